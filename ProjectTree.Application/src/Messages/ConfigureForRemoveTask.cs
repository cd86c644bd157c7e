/*
 * Has the same shape as the POU removal message but targets a task component: component id, device
 * component id, plugin URN and a return-address header that expects a RemoveComponentResult.
 */
using System;
using MessageBus.MessageHeaders;
using ProjectTree.Messages.CommandResults;
using UniformResourceName;

namespace ProjectTree.Application.Messages;

public sealed class ConfigureForRemoveTask
{
    /// <summary>
    /// Nothing is validated, so empty Guids and null references are stored as they come.
    /// </summary>
    public ConfigureForRemoveTask(Guid componentUId, Guid deviceComponentUId, Urn pluginUrn, ReturnAddressHeader<RemoveComponentResult> returnAddressHeader)
    {
        ComponentUId = componentUId;
        PluginUrn = pluginUrn;
        ReturnAddressHeader = returnAddressHeader;
        DeviceComponentUId = deviceComponentUId;
    }

    internal Guid ComponentUId { get; }
    internal Urn PluginUrn { get; }
    internal ReturnAddressHeader<RemoveComponentResult> ReturnAddressHeader { get; }
    internal Guid DeviceComponentUId { get; }
}
