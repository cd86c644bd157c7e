// ProjectTree message contract: the event that writing the project to the device has ended (whatever its outcome).
using MessageBus;

namespace ProjectTree.Messages.Events;

public sealed class ProjectToDeviceWritingCompletedEvent : Event
{
    public static ProjectToDeviceWritingCompletedEvent Instance { get; } = new();
}
