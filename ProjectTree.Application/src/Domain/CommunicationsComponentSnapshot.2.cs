/*
 * Holds a communications component's id, name, port snapshot and visual connector id, and rebuilds
 * the live component from them in CreateComponent.
 */
using FunctionalProgramming;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain;

internal sealed class CommunicationsComponentSnapshot(Guid uniqueId, string name, ProjectComponentPortSnapshot port, string connectableComponentsVisualConnectorId) : NewProjectComponentSnapshot(uniqueId, name)
{
    public ProjectComponentPortSnapshot Port { get; } = port;

    public string ConnectableComponentsVisualConnectorId { get; } = connectableComponentsVisualConnectorId;

    public override CommunicationsComponent CreateComponent()
    {
        // The port snapshot is turned back into a port through its own CreatePort before the
        // component is built around it.
        return new CommunicationsComponent(UniqueId, Name, Port.CreatePort(), ConnectableComponentsVisualConnectorId);
    }
}
