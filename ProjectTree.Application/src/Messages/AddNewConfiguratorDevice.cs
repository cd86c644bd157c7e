/*
 * Asks for a new configurator device to be added, carrying its name and component id with the
 * completion header.
 */
using System;
using AgentModel.Messages;

namespace ProjectTree.Application.Messages;

public class AddNewConfiguratorDevice : Message<CompletionHeader>
{
    public Guid DeviceComponentUId { get; }
    public string DeviceName { get; }

    public AddNewConfiguratorDevice(CompletionHeader header, string deviceName, Guid deviceComponentUId) : base(header)
    {
        // A null name throws ArgumentNullException at once, but an empty string is still accepted.
        this.DeviceName = deviceName ?? throw new ArgumentNullException(nameof(deviceName));
        DeviceComponentUId = deviceComponentUId;
    }
}
