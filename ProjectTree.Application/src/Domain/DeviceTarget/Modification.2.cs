/*
 * Named variant of a device target with a description and two maps. One map goes from connector id
 * to the connected component id. The other goes from connector id to the components that may be
 * connected there. DeviceTarget looks modifications up by Name.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using AgentModel;

namespace ProjectTree.Application.Domain.DeviceTarget
{
    internal sealed class Modification : ValueObject<Modification>
    {
        internal string Name { get; }
        internal string Description { get; }
        /// <summary>
        /// Keyed by connector id; DeviceTarget reads the settings component id from the entry for
        /// the device connector.
        /// </summary>
        internal ImmutableDictionary<string, string> ConnectedComponents { get; }
        internal ImmutableDictionary<string, ImmutableArray<Component>> ConnectableComponents { get; }

        internal Modification(
            string name,
            string description,
            ImmutableDictionary<string, string> connectedComponents,
            ImmutableDictionary<string, ImmutableArray<Component>> connectableComponents)
        {
            Name = name;
            Description = description;
            ConnectedComponents = connectedComponents;
            ConnectableComponents = connectableComponents;
        }

        protected override IEnumerable<object> GetEqualityAttributes()
        {
            yield return Name;
            yield return Description;

            // Equality relies on the immutable dictionaries enumerating in the same order for
            // equal content; connectable arrays are compared item by item.
            foreach (KeyValuePair<string, string> keyValuePair in ConnectedComponents)
            {
                // Each pair is yielded whole, so its key and value are compared together.
                yield return keyValuePair;
            }

            foreach (KeyValuePair<string, ImmutableArray<Component>> keyValuePair in ConnectableComponents)
            {
                yield return keyValuePair.Key;
                // Yielding the length before the items marks where each array ends, so items
                // cannot shift between neighbouring keys in the flat attribute sequence.
                yield return keyValuePair.Value.Length;
                foreach (Component component in keyValuePair.Value)
                {
                    yield return component;
                }
            }
        }
    }
}
