// ProjectTree message contract: the event that a component's name differs from the name of its file.
using MessageBus;

namespace ProjectTree.Messages.Events;

public sealed class NameMismatchWithFileNameDetectedEvent : Event
{
    public NameMismatchWithFileNameDetectedEvent(Guid componentUId, string componentName, string fileName)
    {
        ComponentUId = componentUId;
        ComponentName = componentName;
        FileName = fileName;
    }

    public Guid ComponentUId { get; }
    public string ComponentName { get; }
    public string FileName { get; }
}
