/*
 * Stores the program-unit node: its port snapshot, the visual connector id that chose its
 * connectable components, and those components. Restoring rebuilds only the port from its snapshot
 * and passes the id and the list to PouComponent unchanged, in the same order used when a new node
 * is built from a device target.
 */
using FunctionalProgramming;
using ProjectTree.Application.Domain.Project;
using System;

namespace ProjectTree.Application.Domain;

internal sealed class PouComponentSnapshot : NewProjectComponentSnapshot
{
    public ProjectComponentPortSnapshot PouPort { get; }
    internal FList<ConnectableComponent> ConnectableComponents { get; }
    public string ConnectableComponentsVisualConnectorId { get; }

    internal PouComponentSnapshot(Guid uniqueId, string instanceName, ProjectComponentPortSnapshot pouPort,
        string connectableComponentsVisualConnectorId, FList<ConnectableComponent> connectableComponents) : base(uniqueId, instanceName)
    {
        PouPort = pouPort;
        ConnectableComponentsVisualConnectorId = connectableComponentsVisualConnectorId;
        ConnectableComponents = connectableComponents;
    }

    public override PouComponent CreateComponent() =>
        new(UniqueId, InstanceName, PouPort.CreatePort(), ConnectableComponentsVisualConnectorId, ConnectableComponents);
}
