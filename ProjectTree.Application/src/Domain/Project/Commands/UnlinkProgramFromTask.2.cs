/*
 * Aggregate command that removes one program link from the task component identified by its unique
 * id.
 */
namespace ProjectTree.Application.Domain.Project.Commands
{
    using System;
    using AgentModel;

    internal sealed class UnlinkProgramFromTask : AggregateCommand
    {
        public UnlinkProgramFromTask(
            Guid taskComponentUId,
            ProgramLink programLink)
        {
            TaskComponentUId = taskComponentUId;
            ProgramLink = programLink;
        }

        public Guid TaskComponentUId { get; }
        public ProgramLink ProgramLink { get; }
    }
}
