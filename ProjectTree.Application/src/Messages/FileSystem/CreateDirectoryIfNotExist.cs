/*
 * File-system request naming a directory to create if it does not exist yet.
 */
using System.Collections.Immutable;

namespace ProjectTree.Application.Messages.FileSystem;

public class CreateDirectoryIfNotExist : FileSystemManagerMessage
{
    public CreateDirectoryIfNotExist(string directory)
    {
        Directory = directory;
    }
    public string Directory { get; }
}
