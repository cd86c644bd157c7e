/*
 * Domain event for a newly created project, carrying the project identifier, its single file name
 * and an optional device target identifier.
 */
using AgentModel;
using ProjectTree.Application.Domain.Project;
using System;

namespace ProjectTree.Application.Domain.Events
{
    internal sealed class ProjectCreated : DomainEvent
    {
        public Guid ProjectUId { get; }

        public SingleFileName FileName { get; }

        /// <summary>
        /// This value is nullable, so a project can be created without any device target
        /// identifier.
        /// </summary>
        public string? ProjectDeviceTargetUId { get; }

        internal ProjectCreated(Guid projectUId, SingleFileName fileName, string? projectDeviceTargetUId)
        {
            ProjectUId = projectUId;
            FileName = fileName;
            ProjectDeviceTargetUId = projectDeviceTargetUId;
        }
    }
}
