/*
 * Carries a serial SlaveComponent to connect to the master MasterUId inside the device
 * DeviceComponentUId. Nothing is checked on construction.
 */
using AgentModel;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Project.ModbusMaster.Serial;

namespace ProjectTree.Application.Domain.Project.Commands.ModbusMaster.Serial;

internal sealed class AddSlave : AggregateCommand
{
    internal Guid DeviceComponentUId { get; }

    internal SlaveComponent AddingComponent { get; }

    internal Guid MasterUId { get; }

    /// <summary>
    /// This has the shape that MasterComponent.AddComponent takes. That method connects to the one
    /// port whose group is in this list and throws when none or several match.
    /// </summary>
    internal FList<string> ConnectionGroups { get; }

    public AddSlave(Guid deviceComponentUId, SlaveComponent addingComponent, Guid masterUId,
        FList<string> connectionGroups)
    {
        DeviceComponentUId = deviceComponentUId;
        AddingComponent = addingComponent;
        MasterUId = masterUId;
        ConnectionGroups = connectionGroups;
    }
}
