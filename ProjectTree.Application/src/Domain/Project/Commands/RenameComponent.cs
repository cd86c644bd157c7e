/*
 * Aggregate command that gives the component with the given unique id a new name, passed unchanged
 * and not checked.
 */
namespace ProjectTree.Application.Domain.Project.Commands
{
    using System;
    using AgentModel;

    internal class RenameComponent : AggregateCommand
    {
        public RenameComponent(
            Guid componentUId,
            string newName)
        {
            ComponentUId = componentUId;
            NewName = newName;
        }

        public Guid ComponentUId { get; }
        public string NewName { get; }
    }
}
