/*
 * File-system request carrying the path of a directory to delete.
 */
namespace ProjectTree.Application.Messages.FileSystem;

public class DeleteDirectory : FileSystemManagerMessage
{
    public DeleteDirectory(string path) => Path = path;

    public string Path { get; }
}
