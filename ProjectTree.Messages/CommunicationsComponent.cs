// ProjectTree message contract: the communications node of a device, parent of the Modbus components.
using System.Collections.Immutable;

namespace ProjectTree.Messages;

public sealed class CommunicationsComponent : ProjectComponent
{
    /// <summary>
    /// This constructor chains to the five-argument one with a null maxCount, so a communications
    /// node built this way exposes MaxCount as null.
    /// </summary>
    public CommunicationsComponent(Guid uniqueId, string instanceName, Guid deviceUId,
        ImmutableArray<ConnectableComponent> connectableComponents) : this(uniqueId, instanceName, deviceUId, connectableComponents, null)
    {
    }

    /// <summary>
    /// Each argument is stored unchanged in its property, and the base ProjectComponent keeps
    /// uniqueId as UniqueId.
    /// </summary>
    public CommunicationsComponent(Guid uniqueId, string instanceName, Guid deviceUId,
        ImmutableArray<ConnectableComponent> connectableComponents, int? maxCount) : base(uniqueId)
    {
        InstanceName = instanceName;
        DeviceUId = deviceUId;
        ConnectableComponents = connectableComponents;
        MaxCount = maxCount;
    }

    public string InstanceName { get; }
    public Guid DeviceUId { get; }
    public ImmutableArray<ConnectableComponent> ConnectableComponents { get; }
    /// <summary>
    /// MaxCount is null when the four-argument constructor was used. No range is checked, so any
    /// int passes through as given.
    /// </summary>
    public int? MaxCount { get; }
}
