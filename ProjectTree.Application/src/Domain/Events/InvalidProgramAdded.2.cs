/*
 * Domain event that pairs a program component with the Exception recorded for it; both are fixed
 * at construction.
 */
namespace ProjectTree.Application.Domain.Events
{
    using AgentModel;
    using ProjectTree.Application.Domain.Project;
    using System;

    internal class InvalidProgramAdded : DomainEvent
    {
        public InvalidProgramAdded(
            ProgramComponent program,
            Exception error)
        {
            Error = error;
            Program = program;
        }

        internal ProgramComponent Program { get; }
        internal Exception Error { get; }
    }
}
