// ProjectTree message contract: the command that asks the module to discard the unsaved changes of a component.
using MessageBus;
using MessageBus.MessageHeaders;
using ProjectTree.Messages.CommandResults;
using UniformResourceName;

namespace ProjectTree.Messages.Commands;

public sealed class RollbackComponentChangesCommand : Command
{
    public RollbackComponentChangesCommand(ReturnAddressHeader<RollbackComponentChangesResult> header, Guid componentUid, Urn pluginUrn)
    {
        Header = header;
        ComponentUid = componentUid;
        PluginUrn = pluginUrn;
    }

    public ReturnAddressHeader<RollbackComponentChangesResult> Header { get; }
    public Guid ComponentUid { get; }
    public Urn PluginUrn { get; }
}
