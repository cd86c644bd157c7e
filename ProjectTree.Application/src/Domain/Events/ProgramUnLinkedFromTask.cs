/*
 * Domain event mirroring ProgramLinkedToTask for removal, pairing the program link with the
 * identifier and name of the task it left.
 */
using AgentModel;
using ProjectTree.Application.Domain.Project;
using System;

namespace ProjectTree.Application.Domain.Events
{
    internal class ProgramUnLinkedFromTask : DomainEvent
    {
        internal ProgramLink Link { get; }

        internal Guid TaskComponentUId { get; }

        public string TaskName { get; }

        internal ProgramUnLinkedFromTask(ProgramLink link, Guid taskComponentUId, string taskName)
        {
            Link = link;
            TaskComponentUId = taskComponentUId;
            TaskName = taskName;
        }
    }
}
