/*
 * Fixed record of a project's state: its id, metadata, an optional device component snapshot and
 * the ids of the target root components. Unlike the component snapshots, it has no method that
 * rebuilds anything.
 */
using FunctionalProgramming;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain
{
	internal sealed class ProjectSnapshot
	{
		internal Guid UniqueId { get; }
		internal MetaData MetaData { get; }
		internal Option<DeviceComponentSnapshot> Device { get; }
		internal FList<string> TargetRootComponentIds { get; }

		public ProjectSnapshot(
			Guid uniqueId,
			MetaData metaData,
			Option<DeviceComponentSnapshot> device,
			FList<string> targetRootComponentIds)
		{
			UniqueId = uniqueId;
			MetaData = metaData;
			Device = device;
			TargetRootComponentIds = targetRootComponentIds;
		}
	}
}
