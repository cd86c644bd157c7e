/*
 * Domain event carrying only the identifier of a removed task component.
 */
using AgentModel;

namespace ProjectTree.Application.Domain.Events
{
    internal sealed class TaskComponentRemoved : DomainEvent
    {
        internal Guid ComponentUId { get; }

        internal TaskComponentRemoved(Guid componentUId)
        {
            ComponentUId = componentUId;
        }
    }
}
