/*
 * File system request carrying the name of a file to create.
 */
namespace ProjectTree.Application.Messages.FileSystem;

public class CreateFile(string fileName) : FileSystemManagerMessage
{
    public string FileName { get; } = fileName;
}
