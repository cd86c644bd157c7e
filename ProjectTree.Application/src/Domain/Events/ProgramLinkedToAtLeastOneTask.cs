/*
 * Domain event carrying only a program identifier; ProgramUnlinkedFromAllTasks is its counterpart
 * for the opposite case.
 */
using AgentModel;

namespace ProjectTree.Application.Domain.Events
{
    internal class ProgramLinkedToAtLeastOneTask : DomainEvent
    {
        internal Guid ProgramComponentUId { get; }

        internal ProgramLinkedToAtLeastOneTask(Guid programComponentUId)
        {
            ProgramComponentUId = programComponentUId;
        }
    }
}
