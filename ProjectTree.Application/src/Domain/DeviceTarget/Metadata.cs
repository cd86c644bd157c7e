/*
 * Identity and description of a device target. DeviceTarget copies TargetUniqueId into its
 * UniqueId, and equality compares all four strings, so two targets' metadata match only when id,
 * display name, producer and version all agree.
 */
using System.Collections.Generic;
using AgentModel;

namespace ProjectTree.Application.Domain.DeviceTarget
{
    internal sealed class Metadata : ValueObject<Metadata>
    {
        internal string TargetUniqueId { get; }
        internal string DisplayName { get; }
        internal string Producer { get; }
        internal string Version { get; }

        internal Metadata(string targetUniqueId, string displayName, string producer, string version)
        {
            TargetUniqueId = targetUniqueId;
            DisplayName = displayName;
            Producer = producer;
            Version = version;
        }

        protected override IEnumerable<object> GetEqualityAttributes()
        {
            yield return TargetUniqueId;
            yield return DisplayName;
            yield return Producer;
            yield return Version;
        }
    }
}
