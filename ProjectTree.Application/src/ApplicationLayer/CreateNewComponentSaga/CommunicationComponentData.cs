/*
 * Holds the identifiers, file names, instance name and plugin URN of one component as a read-only
 * value; the constructor copies each argument into a get-only property and nothing changes
 * afterwards.
 */
using System;
using System.Collections.Immutable;
using UniformResourceName;

namespace ProjectTree.Application.ApplicationLayer.CreateNewComponentSaga
{
    public sealed class CommunicationComponentData
    {
        /// <summary>
        /// No argument is checked: null strings or a default ImmutableArray are stored as given.
        /// </summary>
        public CommunicationComponentData(
            Guid componentUId,
            ImmutableArray<string> fileNames,
            string targetComponentId,
            string instanceName,
            Guid parentComponentUId,
            Guid deviceComponentUId,
            Urn pluginUrn)
        {
            ComponentUId = componentUId;
            FileNames = fileNames;
            TargetComponentId = targetComponentId;
            InstanceName = instanceName;
            ParentComponentUId = parentComponentUId;
            DeviceComponentUId = deviceComponentUId;
            PluginUrn = pluginUrn;
        }

        public Guid ComponentUId { get; }
        public ImmutableArray<string> FileNames { get; }
        public string TargetComponentId { get; }
        public string InstanceName { get; }
        public Guid ParentComponentUId { get; }
        public Guid DeviceComponentUId { get; }
        public Urn PluginUrn { get; }
    }
}
