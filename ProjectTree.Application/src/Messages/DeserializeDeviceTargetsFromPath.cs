/*
 * Asks for device targets to be read from a list of paths, and carries a DomainEventHandler along
 * with the paths.
 */
using AgentModel;
using System.Collections.Immutable;

namespace ProjectTree.Application.Messages;

internal sealed class DeserializeDeviceTargetsFromPath
{
    internal DeserializeDeviceTargetsFromPath(ImmutableArray<string> deviceTargetsPaths, DomainEventHandler handler)
    {
        Handler = handler;
        DeviceTargetPaths = deviceTargetsPaths;
    }

    internal ImmutableArray<string> DeviceTargetPaths { get; }
    internal DomainEventHandler Handler { get; }
}
