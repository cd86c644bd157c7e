// ProjectTree message contract: the event that building the project has ended (whatever its outcome).
using MessageBus;

namespace ProjectTree.Messages.Events;

public sealed class ProjectBuildingCompletedEvent : Event
{
    public static ProjectBuildingCompletedEvent Instance { get; } = new();
}
