/*
 * Domain event carrying only the identifier of a removed communication interface, set once and
 * read-only afterwards.
 */
using AgentModel;

namespace ProjectTree.Application.Domain.Events
{
    internal sealed class CommunicationInterfaceRemoved : DomainEvent
    {
        internal Guid ComponentUId { get; }

        internal CommunicationInterfaceRemoved(Guid componentUId)
        {
            ComponentUId = componentUId;
        }
    }
}
