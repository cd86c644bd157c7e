using System.Collections.Generic;
using System.Linq;
using AgentModel;

namespace ProjectTree.Application.Domain.DeviceTarget
{
    /// <summary>
    /// Named group of component ids and nested group names, used to resolve connectable components.
    /// </summary>
    internal sealed class Group : ValueObject<Group>
    {
        internal Group(string name, IEnumerable<string> componentsId, IEnumerable<string> groupNames)
        {
            Name = name;
            // Duplicates are dropped by the hash sets. Equality yields their elements in set
            // enumeration order, so two equal sets built in different orders may not compare
            // equal.
            ComponentIds = componentsId.ToHashSet();
            GroupNames = groupNames.ToHashSet();
        }

        internal string Name { get; }
        internal HashSet<string> ComponentIds { get; }
        internal HashSet<string> GroupNames { get; }

        protected override IEnumerable<object> GetEqualityAttributes()
        {
            yield return Name;

            foreach (var componentId in ComponentIds)
            {
                yield return componentId;
            }

            foreach (var groupName in GroupNames)
            {
                yield return groupName;
            }
        }
    }
}
