// ProjectTree message contract: the event that a component of the project file is being opened under its parent.
using MessageBus;
using UniformResourceName;

namespace ProjectTree.Messages.Events;

public sealed class ComponentOpeningStartedEvent : Event
{
    public ComponentOpeningStartedEvent(Guid componentUId, Guid parentComponentUId, string name, Urn pluginUrn)
    {
        ComponentUId = componentUId;
        ParentComponentUId = parentComponentUId;
        Name = name;
        PluginUrn = pluginUrn;
    }

    public Guid ComponentUId { get; }
    public Guid ParentComponentUId { get; }
    public string Name { get; }
    public Urn PluginUrn { get; }
}
