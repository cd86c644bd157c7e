/*
 * File-system request carrying the name of a file to create.
 */
namespace ProjectTree.Application.Messages.FileSystem;

public class CreateFile : FileSystemManagerMessage
{
    public CreateFile(string fileName)
    {
        FileName = fileName;
    }

    public string FileName { get; }
}
