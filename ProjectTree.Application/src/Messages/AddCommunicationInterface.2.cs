/*
 * Request message, built on a CompletionHeader, to add a communication interface. It carries the
 * project, device and communication component UIds, the target component id and an instance name.
 * The constructor stores every argument as given, with no checks.
 */
using System;
using AgentModel.Messages;

namespace ProjectTree.Application.Messages;

public class AddCommunicationInterface : Message<CompletionHeader>
{
    internal Guid ProjectComponentUId { get; }
    
    internal Guid DeviceComponentUid { get; }
    
    internal Guid CommunicationComponentUId { get; }
    
    internal string TargetComponentId { get; }
    
    internal string InstanceName { get; }

    public AddCommunicationInterface(
        CompletionHeader header,
        Guid projectComponentUId,
        string targetComponentId,
        string instanceName,
        Guid deviceComponentUid,
        Guid communicationComponentUId) : base(header)
    {
        ProjectComponentUId = projectComponentUId;
        TargetComponentId = targetComponentId;
        InstanceName = instanceName;
        DeviceComponentUid = deviceComponentUid;
        CommunicationComponentUId = communicationComponentUId;
    }
}
