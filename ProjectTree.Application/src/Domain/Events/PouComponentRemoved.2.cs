/*
 * Domain event recording that a POU component was removed, identified only by its unique id.
 */
namespace ProjectTree.Application.Domain.Events
{
    using AgentModel;
    using System;

    internal sealed class PouComponentRemoved : DomainEvent
    {
        internal PouComponentRemoved(Guid componentUId)
        {
            ComponentUId = componentUId;
        }

        internal Guid ComponentUId { get; }
    }
}
