/*
 * A domain event carrying the full list of device target snapshots as an immutable list, so
 * receivers can read it but cannot change it through this interface.
 */
using AgentModel;
using ProjectTree.Application.Domain;
using System.Collections.Immutable;

namespace ProjectTree.Application.Messages;

internal sealed class DeviceTargetRepositoryInitialized : DomainEvent
{
    public DeviceTargetRepositoryInitialized(IImmutableList<DeviceTargetSnapshot> deviceTargets)
    {
        DeviceTargets = deviceTargets;
    }

    internal IImmutableList<DeviceTargetSnapshot> DeviceTargets { get; }
}
