/*
 * Internal command that pairs a list of device target file paths with a DomainEventHandler. Both
 * are stored as passed, with no checks.
 */
using System.Collections.Immutable;
using AgentModel;

namespace ProjectTree.Application.Messages;

internal sealed class DeserializeDeviceTargetsFromPath
{
    internal IImmutableList<string> DeviceTargetPaths { get; }
    internal DomainEventHandler Handler { get; }
    
    internal DeserializeDeviceTargetsFromPath(IImmutableList<string> deviceTargetsPaths, DomainEventHandler handler)
    {
        Handler = handler;
        DeviceTargetPaths = deviceTargetsPaths;
    }
}
