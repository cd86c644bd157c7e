// ProjectTree message contract: the event that a component has been opened from the project file.
using MessageBus;

namespace ProjectTree.Messages.Events;

public sealed class ComponentOpenedEvent : Event
{
    public ComponentOpenedEvent(ProjectComponent component)
    {
        Component = component;
    }

    public ProjectComponent Component { get; }
}
