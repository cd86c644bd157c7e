/*
 * Domain event carrying the unique id of a single component; CS0618 warnings are suppressed for
 * this class.
 */
namespace ProjectTree.Application.Domain.Events
{
    using System;
    using AgentModel;

#pragma warning disable CS0618
    internal sealed class MultipleUartUsageFixed : DomainEvent
    {
        public MultipleUartUsageFixed(Guid componentUId)
        {
            ComponentUId = componentUId;
        }

        public Guid ComponentUId { get; }
    }
}
