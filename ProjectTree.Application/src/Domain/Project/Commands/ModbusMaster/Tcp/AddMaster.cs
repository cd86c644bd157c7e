/*
 * Carries a MasterComponent from the Tcp namespace to add under the device identified by
 * DeviceComponentUId. Both values are stored unchecked.
 */
using AgentModel;
using ProjectTree.Application.Domain.Project.ModbusMaster.Tcp;

namespace ProjectTree.Application.Domain.Project.Commands.ModbusMaster.Tcp;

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
