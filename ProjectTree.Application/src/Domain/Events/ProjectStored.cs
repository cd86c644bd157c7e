/*
 * Domain event for a stored project, carrying the same three values as ProjectCreated: identifier,
 * file name and optional device target identifier.
 */
using AgentModel;
using ProjectTree.Application.Domain.Project;
using System;

namespace ProjectTree.Application.Domain.Events
{
    /// <summary>
    /// The Obsolete attribute makes the compiler warn at every place that creates or references
    /// this event.
    /// </summary>
    [Obsolete("Следует уходить от универсальных и неговорящих доменных событий.")]
    internal sealed class ProjectStored : DomainEvent
    {
        public Guid ProjectUId { get; }

        public SingleFileName FileName { get; }

        public string? ProjectDeviceTargetUId { get; }

        internal ProjectStored(Guid projectUId, SingleFileName fileName, string? projectDeviceTargetUId)
        {
            ProjectUId = projectUId;
            FileName = fileName;
            ProjectDeviceTargetUId = projectDeviceTargetUId;
        }
    }
}
