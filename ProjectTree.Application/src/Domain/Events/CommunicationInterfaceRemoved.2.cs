/*
 * Domain event for a removed communication interface, carrying only the unique id of the component
 * concerned.
 */
namespace ProjectTree.Application.Domain.Events
{
    using AgentModel;
    using System;

    internal sealed class CommunicationInterfaceRemoved : DomainEvent
    {
        internal CommunicationInterfaceRemoved(Guid componentUId)
        {
            ComponentUId = componentUId;
        }

        internal Guid ComponentUId { get; }
    }
}
