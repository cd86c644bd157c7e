// ProjectTree message contract: the event that a program has been unlinked from a cyclic task.
using MessageBus;

namespace ProjectTree.Messages.Events;

public sealed class ProgramUnlinkedFromTaskEvent : Event
{
    public ProgramUnlinkedFromTaskEvent(Guid taskComponentUId, string programName, int programExecutionOrder)
    {
        TaskComponentUId = taskComponentUId;
        ProgramName = programName;
        ProgramExecutionOrder = programExecutionOrder;
    }

    /// <summary>
    /// Runs the three-argument constructor first and then sets TaskName. Events built with the
    /// shorter constructor leave TaskName null, so readers must handle both forms.
    /// </summary>
    public ProgramUnlinkedFromTaskEvent(Guid taskComponentUId, string programName, int programExecutionOrder, string taskName)
        : this(taskComponentUId, programName, programExecutionOrder)
    {
        TaskName = taskName;
    }

    public Guid TaskComponentUId { get; }
    public string ProgramName { get; }
    public int ProgramExecutionOrder { get; }
    /// <summary>
    /// TaskName is null unless the four-argument constructor was used.
    /// </summary>
    public string? TaskName { get; }
}
