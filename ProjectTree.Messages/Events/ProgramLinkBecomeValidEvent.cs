// ProjectTree message contract: the event that a program link of a cyclic task is valid again.
using MessageBus;

namespace ProjectTree.Messages.Events;

public sealed class ProgramLinkBecomeValidEvent : Event
{
    public ProgramLinkBecomeValidEvent(Guid taskComponentUId, int order, string programName, string image)
    {
        TaskComponentUId = taskComponentUId;
        Order = order;
        ProgramName = programName;
        Image = image;
    }

    public Guid TaskComponentUId { get; }
    public int Order { get; }
    public string ProgramName { get; }
    public string Image { get; }
}
