/*
 * One modification of a device target. It maps connector ids to the components already connected
 * there and to the components that may be connected there. DeviceTarget looks modifications up by
 * ModificationId with ordinal comparison and uses both maps to answer connection queries. Equality
 * compares the scalar fields and then every key/value pair of both dictionaries.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using AgentModel;
using FunctionalProgramming;

namespace ProjectTree.Application.Domain.DeviceTarget
{
    internal sealed class Modification : ValueObject<Modification>
    {
        internal string ModificationId { get; }

        /// <summary>
        /// When empty, DeviceTarget.GetModificationDisplayNameBy shows ModificationId instead.
        /// </summary>
        internal Option<string> DisplayName { get; }

        internal string Description { get; }

        /// <summary>
        ///     Key - target device connector id of a component for which it is necessary to find other components that can be
        ///     connected
        ///     value - target device id of connected component
        /// </summary>
        internal ImmutableDictionary<string, string> ConnectedComponents { get; }

        /// <summary>
        /// Keyed by connector id, and each value lists the components that may be attached at that
        /// connector. DeviceTarget exposes the keys through GetConnectorIdsBy. It indexes this map
        /// with the id of the single target-component connector found among those keys.
        /// </summary>
        internal ImmutableDictionary<string, ImmutableArray<Component>> ConnectableComponents { get; }

        internal Modification(
            string modificationId,
            string description,
            ImmutableDictionary<string, string> connectedComponents,
            ImmutableDictionary<string, ImmutableArray<Component>> connectableComponents,
            Option<string> displayName
        )
        {
            ModificationId = modificationId;
            Description = description;
            ConnectedComponents = connectedComponents;
            ConnectableComponents = connectableComponents;
            DisplayName = displayName;
        }

        protected override IEnumerable<object> GetEqualityAttributes()
        {
            yield return ModificationId;
            yield return DisplayName;
            yield return Description;
            foreach (var pair in ConnectedComponents)
                yield return pair;
            foreach (var pair in ConnectableComponents)
            {
                yield return pair.Key;
                foreach (var component in pair.Value)
                    yield return component;
            }
        }
    }
}
