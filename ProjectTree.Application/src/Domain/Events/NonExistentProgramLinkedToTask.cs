/*
 * Domain event that pairs a program link with the unique id of a task component, for a link whose
 * program does not exist.
 */
namespace ProjectTree.Application.Domain.Events
{
    using System;
    using AgentModel;
    using ProjectTree.Application.Domain.Project;

    internal sealed class NonExistentProgramLinkedToTask : DomainEvent
    {
        internal NonExistentProgramLinkedToTask(
            ProgramLink link,
            Guid taskComponentUId)
        {
            Link = link;
            TaskComponentUId = taskComponentUId;
        }

        internal ProgramLink Link { get; }
        internal Guid TaskComponentUId { get; }
    }
}
