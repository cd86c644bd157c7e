/*
 * Aggregate command that sets new file names for the component with the given unique id; both
 * values are fixed at construction.
 */
namespace ProjectTree.Application.Domain.Project.Commands
{
    using System;
    using AgentModel;

    internal class ChangeComponentFileNames : AggregateCommand
    {
        public ChangeComponentFileNames(
            Guid componentUId,
            ComponentFileNames fileNames)
        {
            ComponentUId = componentUId;
            FileNames = fileNames;
        }

        public Guid ComponentUId { get; }
        public ComponentFileNames FileNames { get; }
    }
}
