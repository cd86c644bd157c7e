// ProjectTree message contract: the event that a UART is no longer used by more than one communication component.
using MessageBus;

namespace ProjectTree.Messages.Events;

public sealed class MultipleUartUsageFixedEvent : Event
{
    public MultipleUartUsageFixedEvent(Guid componentUId)
    {
        ComponentUId = componentUId;
    }

    public Guid ComponentUId { get; }
}
