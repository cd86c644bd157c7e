// ProjectTree message contract: the command that asks the module to remove a communication component (Modbus master, slave, slave device or interface).
using MessageBus;
using MessageBus.MessageHeaders;
using ProjectTree.Messages.CommandResults;
using UniformResourceName;

namespace ProjectTree.Messages.Commands;

public sealed class RemoveCommunicationComponentCommand : Command
{
    public RemoveCommunicationComponentCommand(ReturnAddressHeader<RemoveComponentResult> header, Guid componentUId, Urn pluginUrn, Guid deviceComponentUId)
    {
        Header = header;
        ComponentUId = componentUId;
        PluginUrn = pluginUrn;
        DeviceComponentUId = deviceComponentUId;
    }

    public ReturnAddressHeader<RemoveComponentResult> Header { get; }
    public Guid ComponentUId { get; }
    public Urn PluginUrn { get; }
    public Guid DeviceComponentUId { get; }
}
