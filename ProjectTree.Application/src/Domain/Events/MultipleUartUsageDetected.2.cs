/*
 * Domain event carrying the unique ids of the UART components involved in multiple UART usage.
 */
namespace ProjectTree.Application.Domain.Events
{
    using AgentModel;
    using FunctionalProgramming;
    using System;

#pragma warning disable CS0618
    internal sealed class MultipleUartUsageDetected : DomainEvent
    {
        public MultipleUartUsageDetected(FList<Guid> uartComponents)
        {
            UartComponents = uartComponents;
        }

        /// <summary>
        /// A public field, not a get-only property, so it can be reassigned after construction.
        /// </summary>
        public FList<Guid> UartComponents;
    }
#pragma warning restore CS0618
}
