// ProjectTree message contract: the event that a communication interface (TCP server or UART) has been removed.
using MessageBus;

namespace ProjectTree.Messages.Events;

public sealed class CommunicationInterfaceRemovedEvent : Event
{
    public CommunicationInterfaceRemovedEvent(Guid componentUId)
    {
        ComponentUId = componentUId;
    }

    public Guid ComponentUId { get; }
}
