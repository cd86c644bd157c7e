/*
 * Reports that one program's place in a task's execution order moved from OldOrder to NewOrder. An
 * empty task id, a blank instance name or a negative order is rejected with ArgumentException.
 */
using AgentModel.Messages;
using System;

namespace ProjectTree.Application.Messages;

public sealed class ProgramLinkOrderChanged : Message<CompletionHeader>
{
    public ProgramLinkOrderChanged(CompletionHeader header, Guid taskComponentUId, string programInstanceName, int oldOrder, int newOrder) : base(header)
    {
        if (taskComponentUId == Guid.Empty)
        {
            throw new ArgumentException(null, nameof(taskComponentUId));
        }

        if (string.IsNullOrWhiteSpace(programInstanceName))
        {
            throw new ArgumentException(null, nameof(programInstanceName));
        }

        // Zero is a valid order: 0 to 3 passes, while -1 throws. Equal old and new orders are
        // accepted, and there is no upper bound.
        if (oldOrder < 0)
        {
            throw new ArgumentException(null, nameof(oldOrder));
        }

        if (newOrder < 0)
        {
            throw new ArgumentException(null, nameof(newOrder));
        }

        TaskComponentUId = taskComponentUId;
        ProgramInstanceName = programInstanceName;
        OldOrder = oldOrder;
        NewOrder = newOrder;
    }

    public Guid TaskComponentUId { get; }
    public string ProgramInstanceName { get; }
    public int OldOrder { get; }
    public int NewOrder { get; }
}
