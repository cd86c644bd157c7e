/*
 * Pairs the completion header with the channel that receives the SaveProjectResult when a save run
 * completes or fails.
 */
using AgentModel.Messages;
using MessageBus;
using ProjectTree.Messages.CommandResults;

namespace ProjectTree.Application.ApplicationLayer;
public readonly struct SaveProjectContext
{
    public SaveProjectContext(CompletionHeader header, IMessageChannel<SaveProjectResult> returnChannel)
    {
        Header = header;
        ReturnChannel = returnChannel;
    }

    public CompletionHeader Header { get; }
    public IMessageChannel<SaveProjectResult> ReturnChannel { get; }
}
