/*
 * Request to remove a communication component, identified by its UId, a plugin Urn and the UId of
 * a device component. The header is the second parameter; nothing is validated.
 */
using System;
using AgentModel.Messages;
using UniformResourceName;

namespace ProjectTree.Application.Messages;

public class RemoveCommunicationComponent : Message<CompletionHeader>
{
    public Guid ComponentUId { get; }
    
    public Urn PluginUrn { get; }
    
    public Guid DeviceComponentUId { get; }
    
    public RemoveCommunicationComponent(
        Guid componentUId, 
        CompletionHeader header, 
        Urn pluginUrn,
        Guid deviceComponentUId) : base(header)
    {
        ComponentUId = componentUId;
        PluginUrn = pluginUrn;
        DeviceComponentUId = deviceComponentUId;
    }
}
