/*
 * Domain event carrying the identifiers of the components involved in multiple UART usage, exposed
 * as a public field.
 */
using AgentModel;
using FunctionalProgramming;

namespace ProjectTree.Application.Domain.Events
{
    internal sealed class MultipleUartUsageDetected : DomainEvent
    {
        public FList<Guid> UartComponents;

        public MultipleUartUsageDetected(FList<Guid> uartComponents)
        {
            UartComponents = uartComponents;
        }
    }
}
