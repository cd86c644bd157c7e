/*
 * Domain event carrying the identifier of one component whose multiple UART usage was resolved.
 */
using AgentModel;

namespace ProjectTree.Application.Domain.Events
{
    internal sealed class MultipleUartUsageFixed : DomainEvent
    {
        public Guid ComponentUId { get; }

        public MultipleUartUsageFixed(Guid componentUId)
        {
            ComponentUId = componentUId;
        }
    }
}
