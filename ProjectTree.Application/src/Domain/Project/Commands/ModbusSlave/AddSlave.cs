/*
 * Carries a SlaveComponent from the ModbusSlave namespace to add under the device identified by
 * DeviceComponentUId. Both values are stored unchecked.
 */
using AgentModel;
using ProjectTree.Application.Domain.Project.ModbusSlave;

namespace ProjectTree.Application.Domain.Project.Commands.ModbusSlave;

internal sealed class AddSlave : AggregateCommand
{
    internal Guid DeviceComponentUId { get; }

    internal SlaveComponent AddingComponent { get; }

    public AddSlave(Guid deviceComponentUId, SlaveComponent addingComponent)
    {
        DeviceComponentUId = deviceComponentUId;
        AddingComponent = addingComponent;
    }
}
