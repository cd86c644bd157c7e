/*
 * Holds the return channel and completion header needed to answer a reset request.
 */
using MessageBus;
using ProjectTree.Messages.CommandResults;
using AgentModel.Messages;

namespace ProjectTree.Application.ApplicationLayer;
public readonly struct ResetServiceContext
{
    public ResetServiceContext(IMessageChannel<ResetResult> returnChannel, CompletionHeader header)
    {
        ReturnChannel = returnChannel;
        Header = header;
    }

    public IMessageChannel<ResetResult> ReturnChannel { get; }
    public CompletionHeader Header { get; }
}
