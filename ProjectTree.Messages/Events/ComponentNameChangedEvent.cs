// ProjectTree message contract: the event that a component has a new name.
using MessageBus;
using UniformResourceName;

namespace ProjectTree.Messages.Events;

public sealed class ComponentNameChangedEvent : Event
{
    /// <summary>The renamed component as the project now describes it.</summary>
    public ComponentNameChangedEvent(ProjectComponent component)
    {
        Component = component;
        ComponentUId = component.UniqueId;
    }

    /// <summary>The new name of a component renamed in its editor plug-in.</summary>
    public ComponentNameChangedEvent(string newName, Guid componentUId, Urn pluginUrn)
    {
        NewName = newName;
        ComponentUId = componentUId;
        PluginUrn = pluginUrn;
    }

    public Guid ComponentUId { get; }
    public ProjectComponent? Component { get; }
    public string? NewName { get; }
    public Urn? PluginUrn { get; }
}
