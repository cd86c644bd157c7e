/*
 * Domain event that pairs a program link with the unique id of the task component it is linked to.
 */
namespace ProjectTree.Application.Domain.Events
{
    using System;
    using AgentModel;
    using ProjectTree.Application.Domain.Project;

    internal class ProgramLinkedToTask : DomainEvent
    {
        internal ProgramLinkedToTask(
            ProgramLink link,
            Guid taskComponentUId)
        {
            Link = link;
            TaskComponentUId = taskComponentUId;
        }

        internal ProgramLink Link { get; }
        /// <summary>
        /// This is the only public member; Link is internal.
        /// </summary>
        public Guid TaskComponentUId { get; }
    }
}
