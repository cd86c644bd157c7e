// ProjectTree message contract: the command that asks the module to rename a component's files after the component's name.
using MessageBus;
using MessageBus.MessageHeaders;
using ProjectTree.Messages.CommandResults;
using UniformResourceName;

namespace ProjectTree.Messages.Commands;

public sealed class ChangeFileNameByComponentNameCommand : Command
{
    public ChangeFileNameByComponentNameCommand(ReturnAddressHeader<ChangeFileNameByComponentNameResult> header, Guid componentUid, Urn pluginUrn)
    {
        Header = header;
        ComponentUid = componentUid;
        PluginUrn = pluginUrn;
    }

    public ReturnAddressHeader<ChangeFileNameByComponentNameResult> Header { get; }
    public Guid ComponentUid { get; }
    public Urn PluginUrn { get; }
}
