/*
 * Value object that pairs a target component's id, name and display name with the connection group
 * and maximum count it is offered under. It can only be built through From.
 */
using System.Collections.Generic;
using AgentModel;
using ProjectTree.Application.Domain.DeviceTarget;
using UniformResourceName;

namespace ProjectTree.Application.Domain.Project
{
	/// <summary>
	/// Represents a component that can be connect via the ITarget identified by connection group and compontent id.
	/// </summary>
	public sealed class ConnectableComponent : ValueObject<ConnectableComponent>
    {
		internal string TargetConnectionGroup { get; }

		internal string TargetComponentId { get; }

		internal string Name { get; }

		internal string DisplayName { get; }

		internal MaxCount MaxCount { get; }

		/// <summary>
		/// The argument order differs: From takes the group before the count, and the constructor
		/// takes them the other way round. component.Id becomes TargetComponentId.
		/// </summary>
		internal static ConnectableComponent From(Component component, string targetConnectionGroup, MaxCount maxCount) =>
            new ConnectableComponent(component.Id, component.Name, component.DisplayName, maxCount, targetConnectionGroup);

        private ConnectableComponent(string targetComponentId, string name, string displayName, MaxCount maxCount, string targetConnectionGroup)
        {
            TargetComponentId = targetComponentId;
            Name = name;
            DisplayName = displayName;
            MaxCount = maxCount;
			TargetConnectionGroup = targetConnectionGroup;
        }

		/// <inheritdoc/>
		protected override IEnumerable<object> GetEqualityAttributes()
		{
			// MaxCount is left out, so two entries that differ only in that value
			// compare equal.
			yield return TargetConnectionGroup;
			yield return TargetComponentId;
			yield return Name;
			yield return DisplayName;
		}
	}
}
