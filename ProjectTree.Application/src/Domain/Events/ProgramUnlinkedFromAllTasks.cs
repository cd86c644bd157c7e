/*
 * Domain event carrying only a program identifier; ProgramLinkedToAtLeastOneTask is its
 * counterpart for the opposite case.
 */
using AgentModel;

namespace ProjectTree.Application.Domain.Events
{
    internal sealed class ProgramUnlinkedFromAllTasks : DomainEvent
    {
        internal Guid ProgramComponentUId { get; }

        internal ProgramUnlinkedFromAllTasks(Guid programComponentUId)
        {
            ProgramComponentUId = programComponentUId;
        }
    }
}
