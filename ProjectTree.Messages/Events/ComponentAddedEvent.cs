// ProjectTree message contract: the event that a component has been added to the project tree.
using MessageBus;

namespace ProjectTree.Messages.Events;

public sealed class ComponentAddedEvent : Event
{
    public ComponentAddedEvent(ProjectComponent component)
    {
        Component = component;
    }

    public ProjectComponent Component { get; }
}
