// ProjectTree message contract: the event that a program became active (linked to at least one task) or inactive (linked to none).
using MessageBus;

namespace ProjectTree.Messages.Events;

public sealed class ProgramStateChangedEvent : Event
{
    public ProgramStateChangedEvent(Guid programComponentUId, bool isActive)
    {
        ProgramComponentUId = programComponentUId;
        IsActive = isActive;
    }

    public Guid ProgramComponentUId { get; }
    public bool IsActive { get; }
}
