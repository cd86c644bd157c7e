/*
 * Domain event recording that a communication component was removed, identified only by its unique
 * id.
 */
namespace ProjectTree.Application.Domain.Events
{
    using AgentModel;
    using System;

    internal sealed class CommunicationComponentRemoved : DomainEvent
    {
        internal CommunicationComponentRemoved(Guid componentUId)
        {
            ComponentUId = componentUId;
        }

        internal Guid ComponentUId { get; }
    }
}
