/*
 * Domain event carrying a list of DeviceTargetSnapshot values, stored as passed; code outside the
 * assembly cannot read the list.
 */
using System.Collections.Immutable;
using AgentModel;
using ProjectTree.Application.Domain;
namespace ProjectTree.Application.Messages;

internal sealed class DeviceTargetRepositoryInitialized : DomainEvent
{
    public DeviceTargetRepositoryInitialized(IImmutableList<DeviceTargetSnapshot> deviceTargets)
    {
        DeviceTargets = deviceTargets;
    }

    internal IImmutableList<DeviceTargetSnapshot> DeviceTargets { get; }
}
