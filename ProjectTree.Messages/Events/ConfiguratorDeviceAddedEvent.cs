// ProjectTree message contract: the event that a configurator device has been added to the project tree.
using MessageBus;
using UniformResourceName;

namespace ProjectTree.Messages.Events;

public sealed class ConfiguratorDeviceAddedEvent : Event
{
    public ConfiguratorDeviceAddedEvent(Guid componentUId, string instanceName, string displayName, Urn pluginUrn)
    {
        ComponentUId = componentUId;
        InstanceName = instanceName;
        DisplayName = displayName;
        PluginUrn = pluginUrn;
    }

    public Guid ComponentUId { get; }
    public string InstanceName { get; }
    public string DisplayName { get; }
    public Urn PluginUrn { get; }
}
