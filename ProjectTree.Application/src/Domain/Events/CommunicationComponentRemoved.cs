/*
 * Domain event carrying only the identifier of a removed communication component, set once in the
 * constructor.
 */
using AgentModel;

namespace ProjectTree.Application.Domain.Events
{
    internal sealed class CommunicationComponentRemoved : DomainEvent
    {
        internal Guid ComponentUId { get; }

        internal CommunicationComponentRemoved(Guid componentUId)
        {
            ComponentUId = componentUId;
        }
    }
}
