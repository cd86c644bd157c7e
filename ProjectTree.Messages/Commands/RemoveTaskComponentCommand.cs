// ProjectTree message contract: the command that asks the module to remove a cyclic task component.
using MessageBus;
using MessageBus.MessageHeaders;
using ProjectTree.Messages.CommandResults;
using UniformResourceName;

namespace ProjectTree.Messages.Commands;

public sealed class RemoveTaskComponentCommand : Command
{
    public RemoveTaskComponentCommand(ReturnAddressHeader<RemoveComponentResult> header, Guid componentUId, Guid deviceComponentUId, Urn pluginUrn)
    {
        Header = header;
        ComponentUId = componentUId;
        DeviceComponentUId = deviceComponentUId;
        PluginUrn = pluginUrn;
    }

    public ReturnAddressHeader<RemoveComponentResult> Header { get; }
    public Guid ComponentUId { get; }
    public Guid DeviceComponentUId { get; }
    public Urn PluginUrn { get; }
}
