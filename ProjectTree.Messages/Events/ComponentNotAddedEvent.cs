// ProjectTree message contract: the event that adding a component failed and it is not part of the project.
using MessageBus;

namespace ProjectTree.Messages.Events;

public sealed class ComponentNotAddedEvent : Event
{
    public ComponentNotAddedEvent(Guid componentUId)
    {
        ComponentUId = componentUId;
    }

    public Guid ComponentUId { get; }
}
