// ProjectTree message contract: the event that a device (controller) has been added to the project, with its connection settings component.
using MessageBus;
using UniformResourceName;

namespace ProjectTree.Messages.Events;

public sealed class DeviceAddedEvent : Event
{
    public DeviceAddedEvent(Guid deviceUId, string name, string modificationName, Urn pluginUrn, Urn connectionSettingsPluginUrn, Guid connectionSettingsComponentUId)
    {
        DeviceUId = deviceUId;
        Name = name;
        ModificationName = modificationName;
        PluginUrn = pluginUrn;
        ConnectionSettingsPluginUrn = connectionSettingsPluginUrn;
        ConnectionSettingsComponentUId = connectionSettingsComponentUId;
    }

    public Guid DeviceUId { get; }
    public string Name { get; }
    public string ModificationName { get; }
    public Urn PluginUrn { get; }
    public Urn ConnectionSettingsPluginUrn { get; }
    public Guid ConnectionSettingsComponentUId { get; }
}
