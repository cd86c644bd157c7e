/*
 * File system request carrying the path of a directory to delete.
 */
namespace ProjectTree.Application.Messages.FileSystem;

public class DeleteDirectory(string path) : FileSystemManagerMessage
{
    public string Path { get;} = path;
}
