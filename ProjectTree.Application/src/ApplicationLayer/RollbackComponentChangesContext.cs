/*
 * Carries the inputs of one rollback run: the component to roll back and the plugin URN whose
 * namespace identifier picks the extension or plugin route. It also holds the channel and header
 * used to report the result and signal completion.
 */
using AgentModel.Messages;
using MessageBus;
using ProjectTree.Messages.CommandResults;
using UniformResourceName;

namespace ProjectTree.Application.ApplicationLayer;
internal struct RollbackComponentChangesContext
{
    internal Guid ComponentUId { get; }
    internal Urn PluginUrn { get; }
    internal IMessageChannel<RollbackComponentChangesResult> ReturnChannel { get; }
    internal CompletionHeader CompletionHeader { get; }

    public RollbackComponentChangesContext(Guid componentUId, Urn pluginUrn, IMessageChannel<RollbackComponentChangesResult> returnChannel, CompletionHeader completionHeader)
    {
        ComponentUId = componentUId;
        PluginUrn = pluginUrn;
        ReturnChannel = returnChannel;
        CompletionHeader = completionHeader;
    }
}
