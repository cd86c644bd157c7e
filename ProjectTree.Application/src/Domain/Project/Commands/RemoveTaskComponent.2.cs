/*
 * Aggregate command to remove a task component, identified by its own unique id together with the
 * unique id of a device component.
 */
namespace ProjectTree.Application.Domain.Project.Commands
{
    using AgentModel;
    using System;

    internal sealed class RemoveTaskComponent : AggregateCommand
    {
        internal RemoveTaskComponent(
            Guid componentUId,
            Guid deviceComponentUid)
        {
            ComponentUId = componentUId;
            DeviceComponentUid = deviceComponentUid;
        }

        internal Guid ComponentUId { get; }
        internal Guid DeviceComponentUid { get; }
    }
}
