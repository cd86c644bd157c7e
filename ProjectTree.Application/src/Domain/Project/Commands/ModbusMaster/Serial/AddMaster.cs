/*
 * Carries a serial MasterComponent, the master type that owns ports, to add under the device
 * identified by DeviceComponentUId. The values are stored unchecked.
 */
using AgentModel;
using ProjectTree.Application.Domain.Project.ModbusMaster.Serial;

namespace ProjectTree.Application.Domain.Project.Commands.ModbusMaster.Serial;

internal sealed class AddMaster : AggregateCommand
{
    internal Guid DeviceComponentUId { get; }

    internal MasterComponent AddingComponent { get; }

    public AddMaster(Guid deviceComponentUId, MasterComponent addingComponent)
    {
        DeviceComponentUId = deviceComponentUId;
        AddingComponent = addingComponent;
    }
}
