/*
 * Value object describing a device-target component: its ids and names, groups, description,
 * connectors, editor plugin name and content source. It offers a display name with fallback and a
 * lookup of connectors by id.
 */
using AgentModel;
using System.Collections.Immutable;
using System.Runtime.InteropServices;

namespace ProjectTree.Application.Domain.DeviceTarget
{
    internal class Component : ValueObject<Component>
    {
        internal string Id { get; }
        internal string Name { get; }
        internal IImmutableList<string> Groups { get; }
        internal string DisplayName { get; }
        internal string Description { get; }
        internal IImmutableList<BaseConnector> Connectors { get; }

        public string EditorPluginName { get; }

        public string ContentSource { get; }

        public Component(
            string id,
            string name,
            IImmutableList<string>? groups,
            string displayName,
            string description,
            IImmutableList<BaseConnector> connectors,
            string editorPluginName,
            string source)
        {
            Id = id;
            Name = name;
            // A null groups argument becomes an empty list, so Groups is never null and the
            // equality loop below can always enumerate it.
            Groups = groups ?? ImmutableList.Create<string>();
            DisplayName = displayName;
            Description = description;
            Connectors = connectors;
            EditorPluginName = editorPluginName;
            ContentSource = source;
        }

        /// <summary>
        /// Groups are yielded one by one in stored order, so the same groups in a different order
        /// give different attributes. Connectors are not yielded, so components that differ only in
        /// their connectors produce identical attributes.
        /// </summary>
        protected override IEnumerable<object> GetEqualityAttributes()
        {
            yield return Id;
            yield return Name;
            foreach (var group in Groups)
            {
                yield return group;
            }
            yield return DisplayName;
            yield return Description;
            yield return EditorPluginName;
            yield return ContentSource;
        }

        /// <summary>
        /// Null or empty DisplayName falls back to Name; for example, a DisplayName of "" with a
        /// Name of "Timer" returns "Timer".
        /// </summary>
        internal string GetDisplayName()
        {
            if (!string.IsNullOrEmpty(DisplayName))
            {
                return DisplayName;
            }
            return Name;
        }

        /// <summary>
        /// Keeps the order of Connectors and returns each matching connector once, even when an id
        /// repeats in connectorIds. No matches, or empty connectorIds, give an empty array.
        /// Contains is called once per connector, so a lazy connectorIds sequence is enumerated
        /// again for each connector.
        /// </summary>
        internal ImmutableArray<BaseConnector> FindConnectorsBy(IEnumerable<string> connectorIds)
        {
            // AsImmutableArray wraps the new array without copying it; nothing else holds the
            // array, so the result cannot change.
            return ImmutableCollectionsMarshal.AsImmutableArray(Connectors
                .Where(c => connectorIds.Contains(c.ConnectorId))
                .ToArray());
        }

        /// <summary>
        /// Only Name and EditorPluginName appear in the text; the ids and groups are left out.
        /// </summary>
        public override string ToString()
        {
            return $"Component [Name={Name}, " +
                   $"EditorPluginName={EditorPluginName}]";
        }
    }
}
