/*
 * Request to rename a component to NewName for the plugin given by its Urn. Unlike
 * ComponentNameChanged, this constructor accepts an empty UId and a blank name.
 */
using System;
using AgentModel.Messages;
using UniformResourceName;

namespace ProjectTree.Application.Messages;

public sealed class RenameComponent : Message<CompletionHeader>
{
    public Guid ComponentUId { get; }
    
    public string NewName { get; }
    
    public Urn PluginUrn { get; }

    public RenameComponent(
        CompletionHeader header, 
        Guid componentUId, 
        string newName, 
        Urn pluginUrn) : 
        base(header)
    {
        ComponentUId = componentUId;
        NewName = newName;
        PluginUrn = pluginUrn;
    }
}
