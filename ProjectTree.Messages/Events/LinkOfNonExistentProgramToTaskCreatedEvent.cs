// ProjectTree message contract: the event that a task in the project file links a program the project does not hold.
using MessageBus;

namespace ProjectTree.Messages.Events;

public sealed class LinkOfNonExistentProgramToTaskCreatedEvent : Event
{
    public LinkOfNonExistentProgramToTaskCreatedEvent(Guid taskComponentUId, string programName, int order)
    {
        TaskComponentUId = taskComponentUId;
        ProgramName = programName;
        Order = order;
    }

    public Guid TaskComponentUId { get; }
    public string ProgramName { get; }
    public int Order { get; }
}
