/*
 * Domain event that pairs a task component with its Exception; the task is exposed through the
 * property named Program.
 */
namespace ProjectTree.Application.Domain.Events
{
    using AgentModel;
    using ProjectTree.Application.Domain.Project;
    using System;

    internal class InvalidTaskAdded : DomainEvent
    {
        public InvalidTaskAdded(
            TaskComponent program,
            Exception error)
        {
            Error = error;
            Program = program;
        }

        internal TaskComponent Program { get; }
        internal Exception Error { get; }
    }
}
