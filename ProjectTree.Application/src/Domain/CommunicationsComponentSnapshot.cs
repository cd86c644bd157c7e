/*
 * Snapshot of a communications component. It holds the id and instance name through the base, plus
 * a port snapshot, a visual connector id and the connectable components, and CreateComponent turns
 * it into a live CommunicationsComponent.
 */
using System;
using UniformResourceName;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain;

internal sealed class CommunicationsComponentSnapshot : NewProjectComponentSnapshot
{
    public CommunicationsComponentSnapshot(Guid uniqueId, string instanceName, ProjectComponentPortSnapshot port, string connectableComponentsVisualConnectorId, FList<ConnectableComponent> connectableComponents) : base(uniqueId, instanceName)
    {
        Port = port;
        ConnectableComponentsVisualConnectorId = connectableComponentsVisualConnectorId;
        ConnectableComponents = connectableComponents;
    }

    public ProjectComponentPortSnapshot Port { get; }
    internal FList<ConnectableComponent> ConnectableComponents { get; }
    public string ConnectableComponentsVisualConnectorId { get; }

    /// <summary>
    /// Each call builds a new component and a new port from Port.CreatePort(), while the
    /// connectable components are passed on as held.
    /// </summary>
    public override CommunicationsComponent CreateComponent()
    {
        return new(UniqueId, InstanceName, Port.CreatePort(), ConnectableComponentsVisualConnectorId, ConnectableComponents);
    }
}
