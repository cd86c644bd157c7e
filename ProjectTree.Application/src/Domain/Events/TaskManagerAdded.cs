/*
 * Domain event for a task manager added under a device, carrying the device identifier, its own
 * identifier, its instance name and the tasks that can connect to it.
 */
using AgentModel;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Project;
using System;

namespace ProjectTree.Application.Domain.Events
{
    internal class TaskManagerAdded : DomainEvent
    {
        internal Guid DeviceUId { get; }
        internal Guid UniqueId { get; }
        internal string InstanceName { get; }
        /// <summary>
        /// The connectable tasks are stored as an FList exactly as passed.
        /// </summary>
        internal FList<ConnectableComponent> ConnectableTasks { get; }

        internal TaskManagerAdded(
            Guid deviceUId,
            Guid uniqueId,
            string instanceName,
            FList<ConnectableComponent> connectableTasks)
        {
            DeviceUId = deviceUId;
            UniqueId = uniqueId;
            InstanceName = instanceName;
            ConnectableTasks = connectableTasks;
        }
    }
}
