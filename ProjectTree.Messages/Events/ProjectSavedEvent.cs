// ProjectTree message contract: the event that the open project has been written to its file.
using MessageBus;

namespace ProjectTree.Messages.Events;

public sealed class ProjectSavedEvent : Event
{
}
