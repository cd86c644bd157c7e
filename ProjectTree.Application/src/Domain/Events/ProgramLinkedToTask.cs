/*
 * Domain event pairing a program link with the identifier and name of the task it joins; TaskName
 * is public and the other members are internal.
 */
using AgentModel;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain.Events
{
    internal class ProgramLinkedToTask : DomainEvent
    {
        internal ProgramLink Link { get; }

        internal Guid TaskComponentUId { get; }

        public string TaskName { get; }

        internal ProgramLinkedToTask(ProgramLink link, Guid taskComponentUId, string taskName)
        {
            Link = link;
            TaskComponentUId = taskComponentUId;
            TaskName = taskName;
        }
    }
}
