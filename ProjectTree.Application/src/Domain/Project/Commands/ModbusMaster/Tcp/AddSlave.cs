/*
 * Carries a Tcp SlaveComponent to add under the master identified by ModbusMasterUId, inside the
 * device identified by DeviceComponentUId. Nothing is checked.
 */
using AgentModel;
using ProjectTree.Application.Domain.Project.ModbusMaster.Tcp;

namespace ProjectTree.Application.Domain.Project.Commands.ModbusMaster.Tcp;

internal sealed class AddSlave : AggregateCommand
{
    internal Guid DeviceComponentUId { get; }

    internal SlaveComponent AddingComponent { get; }

    internal Guid ModbusMasterUId { get; }

    public AddSlave(Guid deviceComponentUId, SlaveComponent addingComponent, Guid modbusMasterUId)
    {
        DeviceComponentUId = deviceComponentUId;
        AddingComponent = addingComponent;
        ModbusMasterUId = modbusMasterUId;
    }
}
