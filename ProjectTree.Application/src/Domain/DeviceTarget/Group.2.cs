using System;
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
            // Duplicates are dropped by the hash sets. Equality yields their elements in ordinal
            // order, so two equal sets built in different orders compare equal.
            ComponentIds = componentsId.ToHashSet();
            GroupNames = groupNames.ToHashSet();
        }

        internal string Name { get; }
        internal HashSet<string> ComponentIds { get; }
        internal HashSet<string> GroupNames { get; }

        protected override IEnumerable<object> GetEqualityAttributes()
        {
            yield return Name;

            foreach (var componentId in ComponentIds.OrderBy(id => id, StringComparer.Ordinal))
            {
                yield return componentId;
            }

            foreach (var groupName in GroupNames.OrderBy(name => name, StringComparer.Ordinal))
            {
                yield return groupName;
            }
        }
    }
}
