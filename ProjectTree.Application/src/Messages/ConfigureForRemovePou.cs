/*
 * Carries what is needed to remove a POU component: its id, the device component id, the plugin
 * URN and a return-address header for the RemoveComponentResult reply.
 */
using System;
using MessageBus.MessageHeaders;
using ProjectTree.Messages.CommandResults;
using UniformResourceName;

namespace ProjectTree.Application.Messages;

public sealed class ConfigureForRemovePou
{
    /// <summary>
    /// Values are stored as given, and no id or URN is validated here.
    /// </summary>
    public ConfigureForRemovePou(Guid componentUId, Guid deviceComponentUId, Urn pluginUrn, ReturnAddressHeader<RemoveComponentResult> returnAddressHeader)
    {
        ComponentUId = componentUId;
        DeviceComponentUId = deviceComponentUId;
        PluginUrn = pluginUrn;
        ReturnAddressHeader = returnAddressHeader;
    }

    internal Guid ComponentUId { get; }
    internal Guid DeviceComponentUId { get; }
    internal Urn PluginUrn { get; }
    internal ReturnAddressHeader<RemoveComponentResult> ReturnAddressHeader { get; }
}
