// ProjectTree message contract: the event that a communication component (Modbus master, slave or slave device) has been removed.
using MessageBus;

namespace ProjectTree.Messages.Events;

public sealed class CommunicationComponentRemovedEvent : Event
{
    public CommunicationComponentRemovedEvent(Guid componentUId)
    {
        ComponentUId = componentUId;
    }

    public Guid ComponentUId { get; }
}
