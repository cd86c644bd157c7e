/*
 * Aggregate root for one device target, keyed by the target unique id taken from its metadata. It
 * holds components with their connectors, connection groups, visual connectors and modifications,
 * and answers lookups over them. Most lookups require a unique match and throw
 * InvalidOperationException otherwise. The constructor checks the visual connectors before the
 * object can be used, and CreateSnapshot passes all held state to a DeviceTargetSnapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AgentModel;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain.DeviceTarget
{
    internal sealed class DeviceTarget : AggregateRoot<string>
    {
        private readonly FList<Group> _groups;
        private readonly FList<BaseVisualConnector> _visualConnectors;
        public override string UniqueId { get; }
        public string FileName { get; }
        public FList<Component> Components { get; }
        internal FList<Modification> Modifications { get; }
        internal Metadata Metadata { get; }
        internal FileNamesForProjectWriting ProjectWritingFileNames { get; }
        private HotReloadFileName HotReloadFileName { get; }

        internal DeviceTarget(
            Metadata metadata,
            FList<Component> components,
            string fileName,
            FList<Group> groups,
            FList<BaseVisualConnector> visualConnectors,
            FList<Modification> modifications,
            FileNamesForProjectWriting projectWritingFileNames,
            HotReloadFileName hotReloadFileName)
        {
            Components = components;
            Metadata = metadata;
            UniqueId = metadata.TargetUniqueId;
            FileName = fileName;
            _visualConnectors = visualConnectors;
            Modifications = modifications;
            ProjectWritingFileNames = projectWritingFileNames;
            HotReloadFileName = hotReloadFileName;
            // Both checks run in the constructor, so no instance exists with duplicate group ids
            // among VisualConnectors or with more than one PouVisualConnector; either case throws
            // InvalidOperationException.
            EnforceVisualConnectorInvariants(_visualConnectors.OfType<VisualConnector>());
            EnforcePouVisualConnectorUniques(_visualConnectors);
            _groups = groups;
        }

        internal IEnumerable<BaseConnector> FindConnectorsByComponentId(string componentId)
        {
            // SingleOrDefault throws if two components share the id; a missing component yields an
            // empty sequence rather than null.
            var connectors = Components.SingleOrDefault(c => c.Id.Equals(componentId, StringComparison.Ordinal))?.Connectors;
            return connectors ?? Enumerable.Empty<BaseConnector>();
        }

        internal Option<Component> FindComponentById(string componentId)
        {
            return Components.SingleOrDefault(c => string.Equals(c.Id, componentId, StringComparison.Ordinal)).AsOption();
        }

        internal IEnumerable<Component> FindConnectableComponents(string connectionGroup)
        {
            return FindConnectableComponents(connectionGroup, Components, _groups);
        }

        internal IEnumerable<Component> FindConnectableComponentsBy(
            string modificationName, string connectorId)
        {
            // Throws InvalidOperationException when the named modification is missing or
            // connectorId is null; a connector id absent from ConnectableComponents makes the
            // dictionary indexer throw KeyNotFoundException.
            Option<Modification> modification = Modifications.SingleOrDefault(mod => string.Equals(mod.Name, modificationName, StringComparison.Ordinal)).AsOption();
            return modification.Match(
                modification => modification.ConnectableComponents[connectorId ?? throw new InvalidOperationException()],
                () => throw new InvalidOperationException());
        }

        internal DeviceTargetSnapshot CreateSnapshot()
        {
            return new(Metadata, Components, _groups, FileName, _visualConnectors, Modifications, ProjectWritingFileNames, HotReloadFileName);
        }

        internal T FindVisualConnectorByType<T>()
        {
            // Returns the default of T when no visual connector of that type exists and throws
            // when there is more than one.
            return FindVisualConnector<T>();
        }

        internal Option<VisualConnector> FindVisualConnectorByGroupUId(string visualGroupUId)
        {
            return _visualConnectors
                .OfType<VisualConnector>()
                .SingleOrDefault(connector => string.Equals(connector.GroupUniqueId, visualGroupUId, StringComparison.Ordinal));
        }

        internal Option<string> FindSettingsComponentIdBy(string modificationName)
        {
            // Resolves the settings component in three steps: the single DeviceVisualConnector,
            // then the modification with the given name, then that modification's
            // ConnectedComponents entry for the connector's DeviceConnectorId. The none branch of
            // each Match and a missing key all throw InvalidOperationException.
            Option<DeviceVisualConnector> deviceVisualConnector = FindVisualConnector<DeviceVisualConnector>().AsOption();
            return deviceVisualConnector.Match(visualConnector =>
            {
                Option<Modification> modification = Modifications
                    .SingleOrDefault(modification => string.Equals(modification.Name, modificationName, StringComparison.Ordinal))
                    .AsOption();

                return modification.Match(
                    modification =>
                    {
                        if (!modification.ConnectedComponents.TryGetValue(visualConnector.DeviceConnectorId, out string? settingsComponentId))
                        {
                            throw new InvalidOperationException();
                        }
                        return settingsComponentId;
                    },
                    () => throw new InvalidOperationException());
            }, () => throw new InvalidOperationException());
        }

        /// <summary>
        /// SingleOrDefault over the connectors of every component throws InvalidOperationException
        /// on a duplicate id, and the catch rethrows it with a resource message naming the id.
        /// Example: if two components each own connector "X", the lookup for "X" fails.
        /// </summary>
        internal Option<BaseConnector> FindConnectorById(string connectorId)
        {
            try
            {
                var connector = Components
                    .SelectMany(component => component.Connectors)
                    .SingleOrDefault(connector => string.Equals(connector.ConnectorId, connectorId, StringComparison.Ordinal));

                return connector;
            }
            catch (InvalidOperationException)
            {
                throw new InvalidOperationException(
                    string.Format(Properties.Resources.FindMoreOneConnectorsById, connectorId));
            }
        }

        private static void EnforceVisualConnectorInvariants(IEnumerable<VisualConnector> visualConnectors)
        {
            // Groups the connectors by GroupUniqueId; any group with two members throws, for
            // example two connectors that both have the id "G1".
            var isVisualConnectorHaveDuplicates = visualConnectors
                .GroupBy(connector => (connector.GroupUniqueId))
                .Any(group => group.Count() > 1);

            if (isVisualConnectorHaveDuplicates)
            {
                throw new InvalidOperationException();
            }
        }

        private static void EnforcePouVisualConnectorUniques(IEnumerable<BaseVisualConnector> visualConnectors)
        {
            // At most one PouVisualConnector is allowed; other kinds of visual connector are not
            // counted here.
            if (visualConnectors.Count(connector => connector is PouVisualConnector) > 1)
            {
                throw new InvalidOperationException();
            }
        }

        private T FindVisualConnector<T>()
        {
            return _visualConnectors.OfType<T>().SingleOrDefault()!;
        }

        internal static IEnumerable<Component> FindConnectableComponents(string groupName, FList<Component> components, FList<Group> groups)
        {
            // Returns an empty array when no group has this name. The match uses string.Equals,
            // which compares ordinally.
            var group = groups.SingleOrDefault(group => group.Name.Equals(groupName));
            if (group == null)
            {
                return Array.Empty<Component>();
            }

            // Component ids resolve lazily, so an unknown id throws only when the result is
            // enumerated. Nested group names expand recursively and come after the group's own
            // components. Example: group A holds component c1 and nested group B, and B holds c2;
            // the result is c1, then c2.
            return group.ComponentIds
                .Select(componentId => components.SingleOrDefault(component => string.Equals(component.Id, componentId, StringComparison.Ordinal)) ?? throw new InvalidOperationException())
                .Concat(group.GroupNames.SelectMany(c => FindConnectableComponents(c, components, groups)));
        }
    }
}
