/*
 * Aggregate command that links the given list of program links to the task component identified by
 * its unique id.
 */
namespace ProjectTree.Application.Domain.Project.Commands
{
    using System;
    using AgentModel;
    using FunctionalProgramming;

    internal class LinkProgramsToTask : AggregateCommand
    {
        public LinkProgramsToTask(
            Guid taskComponentUId,
            FList<ProgramLink> programLinks)
        {
            TaskComponentUId = taskComponentUId;
            ProgramLinks = programLinks;
        }

        public Guid TaskComponentUId { get; }
        public FList<ProgramLink> ProgramLinks { get; }
    }
}
