/*
 * Requests switching to online mode and carries only the completion header.
 */
using AgentModel.Messages;

namespace ProjectTree.Application.Messages.OnlineMode;

public sealed class EnableOnlineMode : Message<CompletionHeader>
{
    public EnableOnlineMode(CompletionHeader header) : base(header)
    {
    }
}
