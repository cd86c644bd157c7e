/*
 * Domain event recording a stored project: its unique id, the file name it was stored under, and
 * the project's device target uid, which is held as a string rather than a Guid.
 */
namespace ProjectTree.Application.Domain.Events
{
    using AgentModel;
    using System;

    internal sealed class ProjectStored : DomainEvent
    {
        internal ProjectStored(Guid projectUId, string fileName, string projectDeviceTargetUId)
        {
            ProjectUId = projectUId;
            FileName = fileName;
            ProjectDeviceTargetUId = projectDeviceTargetUId;
        }

        public Guid ProjectUId { get; }
        public string FileName { get; }
        public string ProjectDeviceTargetUId { get; }
    }
}
