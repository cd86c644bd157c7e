// ProjectTree message contract: the command that asks the module to remove a configurator device component.
using MessageBus;
using MessageBus.MessageHeaders;
using ProjectTree.Messages.CommandResults;
using UniformResourceName;

namespace ProjectTree.Messages.Commands;

public sealed class RemoveConfiguratorDeviceCommand : Command
{
    public RemoveConfiguratorDeviceCommand(ReturnAddressHeader<RemoveComponentResult> header, Guid componentUId, Urn pluginUrn)
    {
        Header = header;
        ComponentUId = componentUId;
        PluginUrn = pluginUrn;
    }

    public ReturnAddressHeader<RemoveComponentResult> Header { get; }
    public Guid ComponentUId { get; }
    public Urn PluginUrn { get; }
}
