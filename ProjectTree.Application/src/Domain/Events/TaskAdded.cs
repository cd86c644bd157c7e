/*
 * Domain event for an added task, carrying its snapshot along with its identifier, instance and
 * display names, plugin URN, target component id, file names, optional connection limit and
 * program links. Handlers can read either the individual values or the whole snapshot.
 */
using AgentModel;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Project;
using UniformResourceName;

namespace ProjectTree.Application.Domain.Events
{
    internal sealed class TaskAdded : DomainEvent
    {
        internal TaskComponentSnapshot Task { get; }
        internal Guid ComponentUId { get; }
        internal string InstanceName { get; }
        internal string DisplayName { get; }
        internal Urn PluginUrn { get; }
        internal string TargetComponentId { get; }
        internal ComponentFileNames FileNames { get; }
        /// <summary>
        /// Wrapped in Option, so a task can come with no maximum count of connectable components.
        /// </summary>
        internal Option<int> MaxConnectableComponentsCount { get; }
        /// <summary>
        /// This is the only public member; the program links arrive as an FList and are stored as
        /// passed.
        /// </summary>
        public FList<ProgramLink> ProgramLinks { get; }

        /// <summary>
        /// The task snapshot is the last parameter, although its property is declared first.
        /// </summary>
        internal TaskAdded(
            Guid componentUId,
            string instanceName,
            string displayName,
            Urn pluginUrn,
            string targetComponentId,
            ComponentFileNames fileNames,
            Option<int> maxConnectableComponentsCount,
            FList<ProgramLink> programLinks,
            TaskComponentSnapshot task)
        {
            ComponentUId = componentUId;
            InstanceName = instanceName;
            DisplayName = displayName;
            PluginUrn = pluginUrn;
            TargetComponentId = targetComponentId;
            FileNames = fileNames;
            MaxConnectableComponentsCount = maxConnectableComponentsCount;
            ProgramLinks = programLinks;
            Task = task;
        }
    }
}
