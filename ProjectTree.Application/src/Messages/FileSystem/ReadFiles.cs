/*
 * ReadFiles asks for a list of files to be read and names the agent that sent the request, while
 * ReadFilesResult carries the file data back as an immutable array.
 */
using System.Collections.Immutable;
using AgentModel.Contract;

namespace ProjectTree.Application.Messages.FileSystem;

public class ReadFiles : FileSystemManagerMessage
{
    public ReadFiles(ImmutableArray<string> fileNames, IAgent sender)
    {
        FileNames = fileNames;
        Sender = sender;
    }

    public ImmutableArray<string> FileNames { get; }
    public IAgent Sender { get; }
}

public sealed class ReadFilesResult
{
    public ReadFilesResult(ImmutableArray<BoundaryObjects.FileData> files)
    {
        Files = files;
    }

    public ImmutableArray<BoundaryObjects.FileData> Files { get; }
}
