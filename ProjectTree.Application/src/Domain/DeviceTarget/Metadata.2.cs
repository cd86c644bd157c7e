/*
 * Identifies a device target by its unique id, display name, producer and version; DeviceTarget
 * takes its UniqueId from TargetUniqueId.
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

        /// <summary>
        /// Two Metadata values are equal only when all four strings are equal.
        /// </summary>
        protected override IEnumerable<object> GetEqualityAttributes()
        {
            yield return TargetUniqueId;
            yield return DisplayName;
            yield return Producer;
            yield return Version;
        }
    }
}
