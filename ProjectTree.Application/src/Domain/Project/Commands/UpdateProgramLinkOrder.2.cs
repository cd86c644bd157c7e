/*
 * Aggregate command that moves a named program link within a task from one order position to
 * another. Its arguments are checked in the constructor.
 */
namespace ProjectTree.Application.Domain.Project.Commands
{
    using AgentModel;
    using System;

    internal sealed class UpdateProgramLinkOrder : AggregateCommand
    {
        public UpdateProgramLinkOrder(Guid taskComponentUId, string programName, int oldOrder, int newOrder)
        {
            // Each check throws an ArgumentException naming the offending parameter, with a null
            // message. Zero orders and an old order equal to the new one pass, so (id, "Main", 0,
            // 0) is accepted, while (id, "Main", -1, 2) fails on oldOrder before newOrder is
            // checked.
            if (taskComponentUId == Guid.Empty)
                throw new ArgumentException(null, nameof(taskComponentUId));
            if (string.IsNullOrWhiteSpace(programName))
                throw new ArgumentException(null, nameof(programName));
            if (oldOrder < 0)
                throw new ArgumentException(null, nameof(oldOrder));
            if (newOrder < 0)
                throw new ArgumentException(null, nameof(newOrder));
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
}
