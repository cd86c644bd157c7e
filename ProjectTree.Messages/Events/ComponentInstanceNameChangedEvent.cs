// ProjectTree message contract: the event that a component has a new instance name.
using MessageBus;

namespace ProjectTree.Messages.Events;

public sealed class ComponentInstanceNameChangedEvent : Event
{
    public ComponentInstanceNameChangedEvent(Guid componentUId, string instanceName)
    {
        ComponentUId = componentUId;
        InstanceName = instanceName;
    }

    public Guid ComponentUId { get; }
    public string InstanceName { get; }
}
