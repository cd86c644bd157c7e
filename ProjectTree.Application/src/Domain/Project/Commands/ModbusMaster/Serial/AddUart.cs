/*
 * Carries a serial UartInterface to connect to the master MasterUId inside the device
 * DeviceComponentUId. Nothing is checked on construction.
 */
using AgentModel;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Project.ModbusMaster.Serial;

namespace ProjectTree.Application.Domain.Project.Commands.ModbusMaster.Serial;

internal sealed class AddUart : AggregateCommand
{
    internal Guid DeviceComponentUId { get; }

    internal UartInterface AddingComponent { get; }

    internal Guid MasterUId { get; }

    /// <summary>
    /// The list must select exactly one master port for MasterComponent.AddComponent, which throws
    /// when no port group is in it or when two are.
    /// </summary>
    internal FList<string> ConnectionGroups { get; }

    public AddUart(Guid deviceComponentUId, UartInterface addingComponent, Guid masterUId,
        FList<string> connectionGroups)
    {
        DeviceComponentUId = deviceComponentUId;
        AddingComponent = addingComponent;
        MasterUId = masterUId;
        ConnectionGroups = connectionGroups;
    }
}
