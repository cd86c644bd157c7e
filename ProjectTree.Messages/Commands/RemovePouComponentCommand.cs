// ProjectTree message contract: the command that asks the module to remove a POU component (program, function, function block).
using MessageBus;
using MessageBus.MessageHeaders;
using ProjectTree.Messages.CommandResults;
using UniformResourceName;

namespace ProjectTree.Messages.Commands;

public sealed class RemovePouComponentCommand : Command
{
    public RemovePouComponentCommand(ReturnAddressHeader<RemoveComponentResult> header, Guid componentUId, Guid deviceComponentUId, Urn pluginUrn)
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
