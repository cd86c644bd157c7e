// ProjectTree message contract: the event that a component has been removed from the project.
using MessageBus;

namespace ProjectTree.Messages.Events;

public sealed class ComponentRemovedEvent : Event
{
    public ComponentRemovedEvent(Guid componentUId)
    {
        ComponentUId = componentUId;
    }

    public Guid ComponentUId { get; }
}
