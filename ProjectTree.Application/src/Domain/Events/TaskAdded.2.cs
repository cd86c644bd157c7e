/*
 * Domain event describing an added task. It carries the task's unique id, instance and display
 * names, plugin URN, target component id, file names, an optional limit on connectable components
 * and its program links, all set once in the constructor and read-only afterwards.
 */
namespace ProjectTree.Application.Domain.Events
{
    using AgentModel;
    using FunctionalProgramming;
    using ProjectTree.Application.Domain.Project;
    using System;
    using System.Collections.Immutable;
    using UniformResourceName;

    internal sealed class TaskAdded : DomainEvent
    {
        internal TaskAdded(
            Guid componentUId,
            string instanceName,
            string displayName,
            Urn pluginUrn,
            string targetComponentId,
            ComponentFileNames fileNames,
            Option<int> maxConnectableComponentsCount,
            FList<ProgramLink> programLinks)
        {
            ComponentUId = componentUId;
            InstanceName = instanceName;
            DisplayName = displayName;
            PluginUrn = pluginUrn;
            TargetComponentId = targetComponentId;
            FileNames = fileNames;
            MaxConnectableComponentsCount = maxConnectableComponentsCount;
            ProgramLinks = programLinks;
        }

        internal Guid ComponentUId { get; }
        internal string InstanceName { get; }
        internal string DisplayName { get; }
        internal Urn PluginUrn { get; }
        internal string TargetComponentId { get; }
        internal ComponentFileNames FileNames { get; }
        /// <summary>
        /// An Option, so the limit on connectable components may be absent.
        /// </summary>
        internal Option<int> MaxConnectableComponentsCount { get; }
        /// <summary>
        /// ProgramLinks is public, while the other members are internal.
        /// </summary>
        public FList<ProgramLink> ProgramLinks { get; }
    }
}
