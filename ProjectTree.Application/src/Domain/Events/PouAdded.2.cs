/*
 * Domain event for a POU added under a device. It carries the device and component unique ids, the
 * instance name, the connectable components as an immutable array and an optional maximum count.
 */
namespace ProjectTree.Application.Domain.Events
{
    using AgentModel;
    using System;
    using FunctionalProgramming;
    using ProjectTree.Application.Domain.Project;
    using System.Collections.Immutable;

    internal sealed class PouAdded : DomainEvent
    {
        internal PouAdded(
            Guid deviceUId,
            Guid componentUid,
            string instanceName,
            ImmutableArray<ConnectableComponent> connectableComponents,
            Option<int> maxCount)
        {
            DeviceUId = deviceUId;
            ComponentUId = componentUid;
            InstanceName = instanceName;
            ConnectableComponents = connectableComponents;
            MaxCount = maxCount;
        }

        internal Guid DeviceUId { get; }
        internal Guid ComponentUId { get; }
        internal string InstanceName { get; }
        internal ImmutableArray<ConnectableComponent> ConnectableComponents { get; }
        /// <summary>
        /// An Option, so the maximum count may be absent; a present value holds the limit.
        /// </summary>
        internal Option<int> MaxCount { get; }
    }
}
