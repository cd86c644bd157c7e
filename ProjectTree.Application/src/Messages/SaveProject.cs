/*
 * Requests a project save. The reply channel is optional and defaults to null, and in that case no
 * SaveProjectResult channel is attached.
 */
using AgentModel.Messages;
using MessageBus;
using ProjectTree.Messages.CommandResults;

namespace ProjectTree.Application.Messages;

public sealed class SaveProject : Message<CompletionHeader>
{
    public SaveProject(CompletionHeader header, IMessageChannel<SaveProjectResult> returnChannel = null) : base(header)
    {
        ReturnChannel = returnChannel;
    }

    internal IMessageChannel<SaveProjectResult> ReturnChannel { get; }
}
