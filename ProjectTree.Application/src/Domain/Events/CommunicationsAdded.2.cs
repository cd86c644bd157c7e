/*
 * Domain event for communications added under a device. It carries the device and component unique
 * ids, the instance name, the components that can be connected and an optional maximum count, all
 * fixed in the constructor.
 */
namespace ProjectTree.Application.Domain.Events
{
    using ProjectTree.Application.Domain.Project;
    using AgentModel;
    using System;
    using FunctionalProgramming;
    using System.Collections.Immutable;

    internal sealed class CommunicationsAdded : DomainEvent
    {
        internal CommunicationsAdded(
            Guid deviceUId,
            Guid componentUId,
            string instanceName,
            FList<ConnectableComponent> connectableComponents,
            Option<int> maxCount)
        {
            DeviceUId = deviceUId;
            ComponentUId = componentUId;
            InstanceName = instanceName;
            ConnectableComponents = connectableComponents;
            MaxCount = maxCount;
        }

        internal Guid DeviceUId { get; }
        internal Guid ComponentUId { get; }
        internal string InstanceName { get; }
        /// <summary>
        /// Held as an FList, while several other events use an ImmutableArray for the same kind of
        /// data.
        /// </summary>
        internal FList<ConnectableComponent> ConnectableComponents { get; }
        /// <summary>
        /// An Option, so the maximum count may be absent.
        /// </summary>
        internal Option<int> MaxCount { get; }
    }
}
