/*
 * Named connection group made of component ids and nested group names. Both collections go through
 * ToHashSet, so duplicate ids collapse to one entry. DeviceTarget.FindRecursive walks GroupNames
 * to collect the components of every nested group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AgentModel;

namespace ProjectTree.Application.Domain.DeviceTarget
{
    internal sealed class Group : ValueObject<Group>
    {
        internal Group(
            string name,
            IEnumerable<string> componentsId,
            IEnumerable<string> groupNames
        )
        {
            Name = name;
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
                yield return componentId;
            foreach (var groupName in GroupNames.OrderBy(n => n, StringComparer.Ordinal))
                yield return groupName;
        }
    }
}
