/*
 * File system request carrying the path of a directory to create if it is absent.
 */
namespace ProjectTree.Application.Messages.FileSystem;

public class CreateDirectoryIfNotExist(string directory) : FileSystemManagerMessage
{
    public string Directory { get; } = directory;
}
