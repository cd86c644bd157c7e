/*
 * Immutable description of a device-target component: id, names, groups, description, connectors,
 * and an optional editor plugin name and content source. The constructor stores each argument as
 * given, except that a null groups list becomes an empty one. The equality attributes, the
 * display-name fallback, connector lookup and ToString only read these stored values, and nothing
 * changes them after construction.
 */
namespace ProjectTree.Application.Domain.DeviceTarget
{
    using AgentModel;
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.Linq;

    internal class Component : ValueObject<Component>
    {
        internal string Id { get; }
        internal string Name { get; }
        internal IImmutableList<string> Groups { get; }
        internal string DisplayName { get; }
        internal string Description { get; }
        internal IImmutableList<BaseConnector> Connectors { get; }

        public string? EditorPluginName { get; }
        public string? ContentSource { get; }

        public Component(
            string id,
            string name,
            IImmutableList<string> groups,
            string displayName,
            string description,
            IImmutableList<BaseConnector> connectors,
            string? editorPluginName,
            string? source)
        {
            Id = id;
            Name = name;
            // With this fallback Groups is never null, so the foreach in GetEqualityAttributes can
            // always enumerate it.
            Groups = groups ?? ImmutableList.Create<string>();
            DisplayName = displayName;
            Description = description;
            Connectors = connectors;
            EditorPluginName = editorPluginName;
            ContentSource = source;
        }

        /// <summary>
        /// Connectors are not yielded, so two components that differ only in their connectors
        /// produce the same sequence; groups are yielded one at a time, in list order.
        /// </summary>
        protected override IEnumerable<object> GetEqualityAttributes()
        {
            yield return Id;
            yield return Name;
            foreach (var group in Groups)
                yield return group;
            yield return DisplayName;
            yield return Description;
            yield return EditorPluginName;
            yield return ContentSource;
        }

        internal string GetDisplayName()
        {
            // Falls back to Name when DisplayName is null or empty, so DisplayName "" with Name
            // "Main" gives "Main"; a whitespace-only DisplayName is returned unchanged.
            return string.IsNullOrEmpty(DisplayName) ? Name : DisplayName;
        }

        /// <summary>
        /// Keeps the matching connectors in their Connectors order, and duplicate ids never repeat
        /// a connector. An empty id list gives an empty array, and connectorIds is enumerated again
        /// for each connector checked.
        /// </summary>
        internal ImmutableArray<BaseConnector> FindConnectorsBy(IEnumerable<string> connectorIds)
        {
            var connectors = new List<BaseConnector>();

            foreach (var connector in Connectors.Where(c => connectorIds.Contains(c.ConnectorId)))
                connectors.Add(connector);

            return connectors.ToArray().ToImmutableArray();
        }

        public override string ToString()
        {
            // A null EditorPluginName prints as nothing, e.g. "Component [Name=Main,
            // EditorPluginName=]".
            return $"{nameof(Component)} [{nameof(Name)}={Name}, {nameof(EditorPluginName)}={EditorPluginName}]";
        }
    }
}
