/*
 * Domain event carrying an added program's snapshot and a flag saying whether any task links to
 * it.
 */
using AgentModel;

namespace ProjectTree.Application.Domain.Events
{
    internal class ProgramAdded : DomainEvent
    {
        internal ProgramComponentSnapshot Program { get; }

        internal bool HasLinksFromTasks { get; }

        public ProgramAdded(ProgramComponentSnapshot program, bool hasLinksFromTasks)
        {
            Program = program;
            HasLinksFromTasks = hasLinksFromTasks;
        }
    }
}
