/*
 * Asks the serializer to read the named file, and carries the requesting agent with the completion
 * header.
 */
using AgentModel.Contract;
using AgentModel.Messages;

namespace ProjectTree.Application.Messages.ProjectSerializer;

internal sealed class Deserialize(CompletionHeader header, string fileName, IAgent sender) : Message<CompletionHeader>(header)
{
    internal IAgent Sender { get; } = sender;
    internal string FileName { get; } = fileName;
}
