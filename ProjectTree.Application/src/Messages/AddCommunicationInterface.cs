/*
 * Carries a request to add a communication interface under a device. It bundles the completion
 * header with the project, device and new communication component ids, the target component id and
 * the instance name, all fixed at construction.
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

    /// <summary>
    /// No argument is checked, so empty Guids or null strings reach the handler unchanged.
    /// </summary>
    public AddCommunicationInterface(CompletionHeader header, Guid projectComponentUId, string targetComponentId, string instanceName, Guid deviceComponentUid, Guid communicationComponentUId) : base(header)
    {
        ProjectComponentUId = projectComponentUId;
        TargetComponentId = targetComponentId;
        InstanceName = instanceName;
        DeviceComponentUid = deviceComponentUid;
        CommunicationComponentUId = communicationComponentUId;
    }
}
