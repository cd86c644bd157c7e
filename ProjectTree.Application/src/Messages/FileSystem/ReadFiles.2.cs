/*
 * File system request carrying an immutable array of file names to read and the agent that sent
 * the request.
 */
using AgentModel.Contract;
using System.Collections.Immutable;

namespace ProjectTree.Application.Messages.FileSystem;

public class ReadFiles(ImmutableArray<string> fileNames, IAgent sender) : FileSystemManagerMessage
{
    public ImmutableArray<string> FileNames { get; } = fileNames;
    public IAgent Sender { get; } = sender;
}
