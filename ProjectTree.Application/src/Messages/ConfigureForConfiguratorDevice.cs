/*
 * Carries a component id and plugin URN with a return-address header typed for
 * RemoveComponentResult, so the reply to this request is a removal result sent to that address.
 */
using System;
using MessageBus.MessageHeaders;
using ProjectTree.Messages.CommandResults;
using UniformResourceName;

namespace ProjectTree.Application.Messages;

public sealed class ConfigureForConfiguratorDevice
{
    public ConfigureForConfiguratorDevice(Guid componentUId, Urn pluginUrn, ReturnAddressHeader<RemoveComponentResult> header)
    {
        ComponentUId = componentUId;
        PluginUrn = pluginUrn;
        ReturnAddressHeader = header;
    }

    internal Guid ComponentUId { get; }
    internal Urn PluginUrn { get; }
    internal ReturnAddressHeader<RemoveComponentResult> ReturnAddressHeader { get; }
}
