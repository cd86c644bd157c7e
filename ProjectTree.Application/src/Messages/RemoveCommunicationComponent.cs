/*
 * Asks to remove a communication component, identified by its id, the device id and the plugin
 * URN. The header comes second in the parameter list, and nothing is checked.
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

    public RemoveCommunicationComponent(Guid componentUId, CompletionHeader header, Urn pluginUrn, Guid deviceComponentUId) : base(header)
    {
        ComponentUId = componentUId;
        PluginUrn = pluginUrn;
        DeviceComponentUId = deviceComponentUId;
    }
}
