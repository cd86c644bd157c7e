// Contract of the IDE's ProjectBuilding module (the builder of the project for the device), written as a stand-in because the module's own assembly can't be had.
using UniformResourceName;

namespace ProjectBuilding.Messages;

/// <summary>A component of the project as the builder needs it: where it sits on the device target.</summary>
public sealed class BuildableProjectComponent
{
    public BuildableProjectComponent(Guid componentUId, string targetComponentId, string? visualConnectorId, Urn pluginUrn,
        Guid? parentComponentUId)
    {
        ComponentUId = componentUId;
        TargetComponentId = targetComponentId;
        VisualConnectorId = visualConnectorId;
        PluginUrn = pluginUrn;
        ParentComponentUId = parentComponentUId;
    }

    public Guid ComponentUId { get; }
    public string TargetComponentId { get; }

    /// <summary>Null for a component that is not drawn on a connector of the device.</summary>
    public string? VisualConnectorId { get; }

    public Urn PluginUrn { get; }

    /// <summary>Null for a component at the top of the project.</summary>
    public Guid? ParentComponentUId { get; }
}
