/*
 * Domain event carrying only the identifier of a removed program organisation unit component.
 */
using AgentModel;
using System;

namespace ProjectTree.Application.Domain.Events
{
    internal sealed class PouComponentRemoved : DomainEvent
    {
        internal Guid ComponentUId { get; }

        internal PouComponentRemoved(Guid componentUId)
        {
            ComponentUId = componentUId;
        }
    }
}
