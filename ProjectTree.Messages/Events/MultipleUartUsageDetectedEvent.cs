// ProjectTree message contract: the event that UARTs are used by more than one communication component.
using System.Collections.Immutable;
using MessageBus;

namespace ProjectTree.Messages.Events;

public sealed class MultipleUartUsageDetectedEvent : Event
{
    public MultipleUartUsageDetectedEvent(IEnumerable<Guid> uartComponentUIds)
    {
        UartComponentUIds = uartComponentUIds.ToImmutableArray();
    }

    public ImmutableArray<Guid> UartComponentUIds { get; }
}
