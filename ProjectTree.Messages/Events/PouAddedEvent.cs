// ProjectTree message contract: the event that the POU node of a device has been added, with the POU kinds that may be added under it.
using MessageBus;
using System.Collections.Immutable;

namespace ProjectTree.Messages.Events;

public sealed class PouAddedEvent : Event
{
    public PouAddedEvent(Guid componentUId, Guid deviceUId, string instanceName, ImmutableArray<ConnectableComponent> connectableComponents)
    {
        ComponentUId = componentUId;
        DeviceUId = deviceUId;
        InstanceName = instanceName;
        ConnectableComponents = connectableComponents;
    }

    public Guid ComponentUId { get; }
    public Guid DeviceUId { get; }
    public string InstanceName { get; }
    public ImmutableArray<ConnectableComponent> ConnectableComponents { get; }
}
