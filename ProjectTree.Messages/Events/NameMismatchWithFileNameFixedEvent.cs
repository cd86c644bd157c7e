// ProjectTree message contract: the event that a component's name and file name agree again.
using MessageBus;

namespace ProjectTree.Messages.Events;

public sealed class NameMismatchWithFileNameFixedEvent : Event
{
    public NameMismatchWithFileNameFixedEvent(Guid componentUId)
    {
        ComponentUId = componentUId;
    }

    public Guid ComponentUId { get; }
}
