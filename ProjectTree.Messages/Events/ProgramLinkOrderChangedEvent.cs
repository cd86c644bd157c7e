// ProjectTree message contract: the event that a program linked to a task moved to another execution order.
using MessageBus;

namespace ProjectTree.Messages.Events;

public sealed class ProgramLinkOrderChangedEvent : Event
{
    public ProgramLinkOrderChangedEvent(Guid taskComponentUId, string programName, int oldOrder, int newOrder)
    {
        TaskComponentUId = taskComponentUId;
        ProgramName = programName;
        OldOrder = oldOrder;
        NewOrder = newOrder;
    }

    public Guid TaskComponentUId { get; }
    public string ProgramName { get; }
    public int OldOrder { get; }
    public int NewOrder { get; }
}
