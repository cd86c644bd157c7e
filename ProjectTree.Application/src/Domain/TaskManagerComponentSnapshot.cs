/*
 * Holds a task manager's saved state and turns it back into a live TaskManagerComponent. The state
 * is its identity from the base snapshot, editor content, file names, a task port snapshot, a
 * visual connector id and the list of connectable components. When the component is rebuilt, the
 * port is first recreated from its own snapshot. The connector id and connectable list are handed
 * over as stored.
 */
using System;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain
{
    internal sealed class TaskManagerComponentSnapshot : NewProjectComponentSnapshot
    {
        public ComponentEditorInfo Content { get; }
        public ComponentFileNames FileNames { get; }
        /// <summary>
        /// The port is kept as a snapshot rather than a live port, so it is rebuilt together with
        /// its connections each time CreateComponent runs.
        /// </summary>
        public ProjectComponentPortSnapshot TaskPort { get; }
        public string ConnectableComponentsVisualConnectorId { get; }
        internal FList<ConnectableComponent> ConnectableComponents { get; }

        public TaskManagerComponentSnapshot(
            Guid uniqueId,
            ComponentEditorInfo content,
            string instanceName,
            ProjectComponentPortSnapshot taskPort,
            ComponentFileNames fileNames,
            string connectableComponentsVisualConnectorId,
            FList<ConnectableComponent> connectableComponents)
                : base(
                    uniqueId: uniqueId,
                    instanceName: instanceName)
        {
            Content = content;
            FileNames = fileNames;
            TaskPort = taskPort;
            ConnectableComponentsVisualConnectorId = connectableComponentsVisualConnectorId;
            ConnectableComponents = connectableComponents;
        }

        /// <summary>
        /// The return type is narrowed to TaskManagerComponent, and the port is recreated from
        /// TaskPort on every call instead of being reused.
        /// </summary>
        public override TaskManagerComponent CreateComponent()
        {
            return new TaskManagerComponent(
                uniqueId: UniqueId,
                tasksPort: TaskPort.CreatePort(),
                instanceName: InstanceName,
                connectableComponentsVisualConnectorId: ConnectableComponentsVisualConnectorId,
                connectableComponents: ConnectableComponents);
        }
    }
}
