/*
 * Reports that one program was unlinked from a task, carrying the task id, the program's instance
 * name and its execution order.
 */
using AgentModel.Messages;
using System;

namespace ProjectTree.Application.Messages;

public sealed class ProgramUnlinkedFromTask : Message<CompletionHeader>
{
    public ProgramUnlinkedFromTask(CompletionHeader header, Guid taskComponentUId, int programExecutionOrder, string programInstanceName) : base(header)
    {
        if (taskComponentUId == Guid.Empty)
        {
            throw new ArgumentException(null, nameof(taskComponentUId));
        }

        // Order zero is allowed and only negative values throw. An empty task id or a blank name
        // also throws ArgumentException naming the parameter.
        if (programExecutionOrder < 0)
        {
            throw new ArgumentException(null, nameof(programExecutionOrder));
        }

        if (string.IsNullOrWhiteSpace(programInstanceName))
        {
            throw new ArgumentException(null, nameof(programInstanceName));
        }

        TaskComponentUId = taskComponentUId;
        ProgramInstanceName = programInstanceName;
        ProgramExecutionOrder = programExecutionOrder;
    }

    public Guid TaskComponentUId { get; }
    public string ProgramInstanceName { get; }
    public int ProgramExecutionOrder { get; }
}
