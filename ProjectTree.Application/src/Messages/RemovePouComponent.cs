/*
 * Request to remove a POU component by UId, plugin Urn and device component UId, stored
 * unvalidated. Its properties are internal, so only this assembly reads them.
 */
using System;
using AgentModel.Messages;
using UniformResourceName;

namespace ProjectTree.Application.Messages;

public sealed class RemovePouComponent : Message<CompletionHeader>
{
    internal Guid ComponentUId { get; }
    
    internal Urn PluginUrn { get; }
    
    internal Guid DeviceComponentUId { get; }

    public RemovePouComponent(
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
