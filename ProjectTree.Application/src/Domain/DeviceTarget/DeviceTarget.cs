/*
 * Aggregate for one target device: it holds the device's components, connector groups,
 * modifications and visual connectors, and answers which components may be connected at a given
 * connector. Most lookups search Components or Modifications by ordinal id and use
 * SingleOrDefault, so a duplicate id throws instead of silently picking one. Connectable
 * components come from one of two places: a connector's connections group, which FindRecursive
 * expands through the group tree, or a modification's ConnectableComponents map keyed by connector
 * id. The constructor rejects inconsistent visual connectors, and CreateSnapshot hands the same
 * state back out as a DeviceTargetSnapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FunctionalProgramming;
using AgentModel;
using ProjectTree.Application.Properties;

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
            HotReloadFileName hotReloadFileName
        )
        {
            Components = components;
            Metadata = metadata;
            UniqueId = metadata.TargetUniqueId;
            FileName = fileName;
            _visualConnectors = visualConnectors;
            Modifications = modifications;
            ProjectWritingFileNames = projectWritingFileNames;
            HotReloadFileName = hotReloadFileName;
            // These checks run at construction, so every later lookup by visual group id, or of
            // the POU connector, can rely on at most one match. A violation throws
            // InvalidOperationException and no target is built.
            EnforceVisualConnectorInvariants(_visualConnectors.OfType<VisualConnector>());
            EnforcePouVisualConnectorUniques(_visualConnectors);
            _groups = groups;
        }

        /// <summary>
        /// Returns an empty sequence when no component has the id. If two components share the id,
        /// SingleOrDefault throws.
        /// </summary>
        internal IEnumerable<BaseConnector> FindConnectorsByComponentId(string componentId) => Components
            .SingleOrDefault(c => c.Id.Equals(componentId, StringComparison.Ordinal))?.Connectors
         ?? Enumerable.Empty<BaseConnector>();

        internal Option<Component> FindComponentById(string componentId) => Components
            .SingleOrDefault(c => string.Equals(c.Id, componentId, StringComparison.Ordinal))
            .AsOption();

        internal IEnumerable<Component> FindConnectableComponentsByGroup(string connectionGroup) =>
            FindConnectableComponents(connectionGroup);

        /// <summary>
        /// Only slot and variable connectors carry a connections group. Any other connector type,
        /// such as FixConnector, throws InvalidOperationException, and so does an id that matches
        /// no connector.
        /// </summary>
        internal IEnumerable<Component> FindConnectableComponentsBy(string connectorId) =>
            FindConnectorBy(connectorId)
                .Match(
                    connector => connector switch
                    {
                        SlotConnector slotConnector => FindConnectableComponents(slotConnector.ConnectionsGroup),
                        VarConnector varConnector => FindConnectableComponents(varConnector.ConnectionsGroup),
                        _ => throw new InvalidOperationException()
                    },
                    () => throw new InvalidOperationException()
                );

        internal IEnumerable<Component> FindConnectableComponentsBy(
            string modificationId,
            Component targetComponent
        )
        {
            // The keys are the connector ids for which this modification lists connectable
            // components. An unknown modification id throws here.
            var modificationAvailableByTargetComponents =
                (Modifications.SingleOrDefault(mod => string.Equals(mod.ModificationId, modificationId))
                    ?? throw new InvalidOperationException())
                .ConnectableComponents.Keys;

            // The target component must yield exactly one connector for those keys. None throws
            // through the null check, and more than one throws from SingleOrDefault.
            var requestedBaseConnector =
                targetComponent.FindConnectorsBy(modificationAvailableByTargetComponents).SingleOrDefault()
                    ?? throw new InvalidOperationException();

            // Indexes the modification's map with that connector's id. For example, keys {slot1,
            // slot2} and a component whose matching connector is slot2 return the components
            // listed under slot2.
            return FindModificationBy(modificationId)
                .ThrowIfNone<InvalidOperationException>()
                .Map(
                    modification => modification.ConnectableComponents[requestedBaseConnector.ConnectorId
                        ?? throw new InvalidOperationException()]
                )
                .Unwrap();
        }

        /// <summary>
        /// Returns the same keys that the two-argument FindConnectableComponentsBy hands to the
        /// target component's FindConnectorsBy.
        /// </summary>
        internal IEnumerable<string> GetConnectorIdsBy(string modificationId) =>
            FindModificationBy(modificationId)
                .ThrowIfNone<InvalidOperationException>()
                .Map(modification => modification.ConnectableComponents.Keys)
                .GetOrElse(() => throw new InvalidOperationException());

        /// <summary>
        /// Falls back to the modification id when the modification has no display name.
        /// </summary>
        internal string GetModificationDisplayNameBy(string modificationId) =>
            FindModificationBy(modificationId)
                .ThrowIfNone<InvalidOperationException>()
                .Map(modification => modification.DisplayName.GetOrElse(modification.ModificationId))
                .Unwrap();

        /// <summary>
        /// Passes the same instances, not copies, so the snapshot shares them with this target.
        /// </summary>
        internal DeviceTargetSnapshot CreateSnapshot() =>
            new(Metadata, Components, _groups, FileName, _visualConnectors,
                Modifications, ProjectWritingFileNames, HotReloadFileName);

        /// <summary>
        /// SingleOrDefault yields default when no visual connector of type T exists and throws when
        /// there are several. Only PouVisualConnector is limited to one by the constructor.
        /// </summary>
        internal T FindVisualConnectorByType<T>() =>
            FindVisualConnector<T>();

        /// <summary>
        /// The constructor keeps group ids unique among VisualConnectors, so at most one can match
        /// here.
        /// </summary>
        internal Option<VisualConnector> FindVisualConnectorByGroupUId(string visualGroupUId) =>
            _visualConnectors
                .OfType<VisualConnector>()
                .SingleOrDefault(connector =>
                    string.Equals(connector.GroupUniqueId, visualGroupUId, StringComparison.Ordinal));

        /// <summary>
        /// Finds the component that the modification connects at the device visual connector's
        /// connector id. For example, DeviceConnectorId slot0 and ConnectedComponents {slot0: cpu}
        /// give cpu. A missing modification or a missing map entry ends in
        /// InvalidOperationException rather than an empty result.
        /// </summary>
        internal Option<string> FindComponentIdByModification(string modificationId) =>
            FindVisualConnector<DeviceVisualConnector>()
                .AsOption()
                .Match(
                    visualConnector => Modifications
                        .SingleOrDefault(modification => string.Equals(
                            modification.ModificationId,
                            modificationId,
                            StringComparison.Ordinal
                        )).AsOption()
                        .Match(
                            modification =>
                            {
                                if (!modification.ConnectedComponents.TryGetValue(visualConnector.DeviceConnectorId,
                                    out var componentId))
                                    throw new InvalidOperationException();

                                return componentId;
                            },
                            () => throw new InvalidOperationException()
                        ),
                    () => throw new InvalidOperationException()
                );

        internal Option<BaseConnector> FindConnectorById(string connectorId) => FindConnectorBy(connectorId);

        private IEnumerable<Component> FindConnectableComponents(string connectionGroup) =>
            FindRecursive(connectionGroup, Components, _groups);

        private Option<BaseConnector> FindConnectorBy(string connectorId)
        {
            try
            {
                // SingleOrDefault throws InvalidOperationException when two components expose the
                // same connector id. The catch rethrows it with a message naming that id. No match
                // yields null, which is converted to the Option return type.
                return Components
                    .SelectMany(component => component.Connectors)
                    .SingleOrDefault(connector =>
                        string.Equals(connector.ConnectorId, connectorId, StringComparison.Ordinal));
            }
            catch (InvalidOperationException)
            {
                throw new InvalidOperationException(
                    string.Format(Resources.FindMoreOneConnectorsById, connectorId)
                );
            }
        }

        private static void EnforceVisualConnectorInvariants(
            IEnumerable<VisualConnector> visualConnectors
        )
        {
            if (visualConnectors.GroupBy(connector => connector.GroupUniqueId).Any(group => group.Count() > 1))
                throw new InvalidOperationException();
        }

        private static void EnforcePouVisualConnectorUniques(
            IEnumerable<BaseVisualConnector> visualConnectors
        )
        {
            if (visualConnectors.Count(connector => connector is PouVisualConnector) > 1)
                throw new InvalidOperationException();
        }

        private T FindVisualConnector<T>() =>
            _visualConnectors
                .OfType<T>()
                .SingleOrDefault();

        private Option<Modification> FindModificationBy(string id)
        {
            return Modifications.SingleOrDefault(mod => string.Equals(mod.ModificationId, id, StringComparison.Ordinal));
        }

        /// <summary>
        /// Expands a group into components: first the group's own component ids, each resolved by
        /// ordinal match, then the components of each nested group, recursively. Group A {c1;
        /// groups B} with B {c2} yields c1 then c2. An unknown group name yields nothing. The
        /// result is lazy, so an absent or duplicated component id throws only when the sequence is
        /// enumerated. A component listed in two of the groups reached appears twice.
        /// </summary>
        internal static IEnumerable<Component> FindRecursive(
            string groupName,
            FList<Component> components,
            FList<Group> groups
        )
        {
            var group = groups.SingleOrDefault(group => group.Name.Equals(groupName));
            if (group is null)
                return Array.Empty<Component>();

            return group.ComponentIds.Select(componentId =>
                        components.SingleOrDefault(component =>
                            string.Equals(component.Id, componentId, StringComparison.Ordinal)
                        ) ?? throw new InvalidOperationException()
                    ).Concat(
                        group.GroupNames.SelectMany(c => FindRecursive(c, components, groups))
                    );
        }
    }
}
