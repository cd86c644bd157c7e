/*
 * Requests removing a program, identified by name and execution order, from the task component
 * with the given id.
 */
using AgentModel.Messages;

namespace ProjectTree.Application.Messages;

public sealed class UnlinkProgramFromTask : Message<CompletionHeader>
{
    public Guid TaskComponentUId { get; }

    public int ProgramExecutionOrder { get; }

    public string ProgramName { get;  }

    public UnlinkProgramFromTask(CompletionHeader header, Guid taskComponentUId, int programExecutionOrder, string programName) : base(header)
    {
        // An empty Guid cannot identify a task and is rejected.
        if (taskComponentUId == Guid.Empty)
        {
            throw new ArgumentException(null, nameof(taskComponentUId));
        }

        // Null, empty and whitespace-only program names are all rejected; both checks pass a null
        // message, so the exception uses its default text.
        if (string.IsNullOrWhiteSpace(programName))
        {
            throw new ArgumentException(null, nameof(programName));
        }

        TaskComponentUId = taskComponentUId;
        ProgramName = programName;
        // The execution order is stored as given, with no range check.
        ProgramExecutionOrder = programExecutionOrder;
    }
}
