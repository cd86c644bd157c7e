// ProjectTree message contract: the event that a project has been created or opened, with the device targets it uses.
using FunctionalProgramming;
using MessageBus;

namespace ProjectTree.Messages.Events;

public sealed class ProjectCreatedEvent : Event
{
    public ProjectCreatedEvent(Guid projectUId, string fileName, FList<string> deviceTargetUIds)
    {
        ProjectUId = projectUId;
        FileName = fileName;
        DeviceTargetUIds = deviceTargetUIds;
    }

    public Guid ProjectUId { get; }
    public string FileName { get; }
    public FList<string> DeviceTargetUIds { get; }
}
