/*
 * Request message to add a component. It carries the new component's UId, the device and parent
 * UIds, the target component id and the instance name. Values are stored unvalidated, and the
 * header comes last among the constructor parameters.
 */
using System;
using AgentModel.Messages;

namespace ProjectTree.Application.Messages;

public sealed class AddNewComponent : Message<CompletionHeader>
{
    internal Guid NewComponentUId { get; }
    
    internal Guid DeviceComponentUId { get; }
    
    internal string TargetComponentId { get; }
    
    internal string NewComponentInstanceName { get; }
    
    internal Guid ParentComponentUId { get; }

    public AddNewComponent(Guid newComponentUId, Guid deviceComponentUId, string targetComponentId, string newComponentInstanceName, Guid parentComponentUId, CompletionHeader header) : base(header)
    {
        TargetComponentId = targetComponentId;
        DeviceComponentUId = deviceComponentUId;
        NewComponentInstanceName = newComponentInstanceName;
        ParentComponentUId = parentComponentUId;
        NewComponentUId = newComponentUId;
    }
}
