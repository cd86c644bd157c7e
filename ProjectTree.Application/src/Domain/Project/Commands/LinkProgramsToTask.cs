/*
 * Carries a list of program links to attach to the task component identified by TaskComponentUId.
 * The list is stored as given.
 */
using AgentModel;
using FunctionalProgramming;

namespace ProjectTree.Application.Domain.Project.Commands;

internal class LinkProgramsToTask : AggregateCommand
{
    public Guid TaskComponentUId { get; }

    public FList<ProgramLink> ProgramLinks { get; }

    public LinkProgramsToTask(Guid taskComponentUId, FList<ProgramLink> programLinks)
    {
        TaskComponentUId = taskComponentUId;
        ProgramLinks = programLinks;
    }
}
