/*
 * Domain event recording that a task component was removed, identified only by its unique id.
 */
namespace ProjectTree.Application.Domain.Events
{
    using AgentModel;
    using System;

    internal sealed class TaskComponentRemoved : DomainEvent
    {
        internal TaskComponentRemoved(Guid componentUId)
        {
            ComponentUId = componentUId;
        }

        internal Guid ComponentUId { get; }
    }
}
