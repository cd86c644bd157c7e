/*
 * Names a task component to remove by ComponentUId, along with the UId of the device holding it.
 * Neither value is checked.
 */
using AgentModel;

namespace ProjectTree.Application.Domain.Project.Commands;

internal sealed class RemoveTaskComponent : AggregateCommand
{
    internal Guid ComponentUId { get; }
    
    internal Guid DeviceComponentUid { get; }

    internal RemoveTaskComponent(Guid componentUId, Guid deviceComponentUid)
    {
        ComponentUId = componentUId;
        DeviceComponentUid = deviceComponentUid;
    }
}
