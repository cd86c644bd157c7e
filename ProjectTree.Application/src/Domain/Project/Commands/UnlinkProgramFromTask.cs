/*
 * Carries one program link to detach from the task component identified by TaskComponentUId,
 * stored unchecked.
 */
using AgentModel;

namespace ProjectTree.Application.Domain.Project.Commands;

internal sealed class UnlinkProgramFromTask : AggregateCommand
{
    public Guid TaskComponentUId { get; }

    public ProgramLink ProgramLink { get; }

    public UnlinkProgramFromTask(Guid taskComponentUId, ProgramLink programLink)
    {
        TaskComponentUId = taskComponentUId;
        ProgramLink = programLink;
    }
}
