/*
 * Requests online mode; it carries only its completion header.
 */
using AgentModel.Messages;

namespace ProjectTree.Application.Messages.OnlineMode;

public sealed class EnableOnlineMode(CompletionHeader header) : Message<CompletionHeader>(header)
{
}
