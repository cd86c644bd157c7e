/*
 * Carries a move of one named program link within a task from OldOrder to NewOrder, validated on
 * construction.
 */
using AgentModel;

namespace ProjectTree.Application.Domain.Project.Commands;

internal sealed class UpdateProgramLinkOrder : AggregateCommand
{
    public Guid TaskComponentUId { get; }

    public string ProgramInstanceName { get; }

    public int OldOrder { get; }

    public int NewOrder { get; }

    public UpdateProgramLinkOrder(Guid taskComponentUId, string programInstanceName, int oldOrder, int newOrder)
    {
        // Each check throws ArgumentException with a null message, so only the name of the bad
        // parameter identifies the failure.
        if (taskComponentUId == Guid.Empty)
        {
            throw new ArgumentException(null, nameof(taskComponentUId));
        }

        if (string.IsNullOrWhiteSpace(programInstanceName))
        {
            throw new ArgumentException(null, nameof(programInstanceName));
        }

        // Zero passes, so orders may start at 0. Equal old and new orders are not rejected.
        if (int.IsNegative(oldOrder))
        {
            throw new ArgumentException(null, nameof(oldOrder));
        }

        if (int.IsNegative(newOrder))
        {
            throw new ArgumentException(null, nameof(newOrder));
        }

        TaskComponentUId = taskComponentUId;
        ProgramInstanceName = programInstanceName;
        OldOrder = oldOrder;
        NewOrder = newOrder;
    }
}
