// ProjectTree message contract: the event that the device targets have been loaded.
using MessageBus;
using System.Collections.Immutable;

namespace ProjectTree.Messages.Events;

public sealed class TargetsLoadedEvent : Event
{
    public TargetsLoadedEvent(ImmutableArray<DeviceTarget> targets)
    {
        Targets = targets;
    }

    public ImmutableArray<DeviceTarget> Targets { get; }
}
