/*
 * Names a communication component to remove by ComponentUId, together with the UId of the device
 * that holds it.
 */
using AgentModel;

namespace ProjectTree.Application.Domain.Project.Commands;

internal sealed class RemoveCommunicationComponent : AggregateCommand
{
    internal Guid ComponentUId { get; }
    
    internal Guid DeviceComponentUid { get; }

    internal RemoveCommunicationComponent(Guid componentUId, Guid deviceComponentUid)
    {
        ComponentUId = componentUId;
        DeviceComponentUid = deviceComponentUid;
    }
}
