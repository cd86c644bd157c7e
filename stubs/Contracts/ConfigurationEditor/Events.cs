// Contract of the IDE's ConfigurationEditor module (the configurator of extension devices), written as a stand-in because the module's own assembly can't be had.
using MessageBus;

namespace ConfigurationEditor.Messages.Events;

/// <summary>The user asked, in the configurator, for a new device <see cref="DeviceName"/>.</summary>
public sealed class AddDeviceRequestCreatedEvent : Event
{
    public AddDeviceRequestCreatedEvent(string deviceName) => DeviceName = deviceName;

    public string DeviceName { get; }
}
