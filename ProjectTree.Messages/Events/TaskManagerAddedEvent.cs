// ProjectTree message contract: the event that the task manager of a device has been added, with the task kinds that may be added under it.
using System.Collections.Immutable;
using MessageBus;
using UniformResourceName;

namespace ProjectTree.Messages.Events;

public sealed class TaskManagerAddedEvent : Event
{
    // Callers pass these arguments by name, so the parameter names are part of the contract.
    public TaskManagerAddedEvent(Guid evUniqueId, string taskManagerComponentInstanceName,
        ImmutableArray<ConnectableComponent> connectableComponents, Urn pluginUrn, Guid deviceUId)
        : this(evUniqueId, taskManagerComponentInstanceName, connectableComponents, pluginUrn, deviceUId, null)
    {
    }

    public TaskManagerAddedEvent(Guid evUniqueId, string taskManagerComponentInstanceName,
        ImmutableArray<ConnectableComponent> connectableComponents, Urn pluginUrn, Guid deviceUId, int? maxCount)
    {
        UniqueId = evUniqueId;
        InstanceName = taskManagerComponentInstanceName;
        ConnectableComponents = connectableComponents;
        PluginUrn = pluginUrn;
        DeviceUId = deviceUId;
        MaxCount = maxCount;
    }

    public Guid UniqueId { get; }
    public string InstanceName { get; }
    public ImmutableArray<ConnectableComponent> ConnectableComponents { get; }
    public Urn PluginUrn { get; }
    public Guid DeviceUId { get; }
    public int? MaxCount { get; }
}
