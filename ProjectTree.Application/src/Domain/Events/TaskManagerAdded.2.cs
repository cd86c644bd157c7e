/*
 * Domain event for a task manager added under a device. It carries the device unique id, the
 * manager's own unique id, the instance name, the connectable tasks as an FList and an optional
 * maximum count.
 */
namespace ProjectTree.Application.Domain.Events
{
    using AgentModel;
    using FunctionalProgramming;
    using ProjectTree.Application.Domain.Project;
    using System;

    internal class TaskManagerAdded : DomainEvent
    {
        internal TaskManagerAdded(
            Guid deviceUId,
            Guid uniqueId,
            string instanceName,
            FList<ConnectableComponent> connectableTasks,
            Option<int> maxCount)
        {
            DeviceUId = deviceUId;
            UniqueId = uniqueId;
            InstanceName = instanceName;
            ConnectableTasks = connectableTasks;
            MaxCount = maxCount;
        }

        internal Guid DeviceUId { get; }
        internal Guid UniqueId { get; }
        internal string InstanceName { get; }
        internal FList<ConnectableComponent> ConnectableTasks { get; }
        /// <summary>
        /// An Option, so the maximum count may be absent.
        /// </summary>
        internal Option<int> MaxCount { get; }
    }
}
