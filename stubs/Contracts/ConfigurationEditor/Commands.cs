// Contract of the IDE's ConfigurationEditor module (the configurator of extension devices), written as a stand-in because the module's own assembly can't be had.
using System.Collections.Immutable;
using ConfigurationEditor.Messages.CommandResults;
using MessageBus;
using MessageBus.MessageHeaders;

namespace ConfigurationEditor.Messages.Commands;

/// <summary>Asks the configurator to create a device <see cref="DeviceName"/> in the project folder <see cref="Path"/>.</summary>
public sealed class AddNewDeviceCommand : Command
{
    public AddNewDeviceCommand(ReturnAddressHeader<AddNewDeviceResult> header) => Header = header;

    public ReturnAddressHeader<AddNewDeviceResult> Header { get; }
    public required string Path { get; init; }
    public required string DeviceName { get; init; }

    /// <summary>The device's UId; the result carries it back.</summary>
    public required Guid CorrelationId { get; init; }
}

/// <summary>Asks the configurator to remove the device <see cref="CorrelationId"/> and its files.</summary>
public sealed class RemoveDeviceCommand : Command
{
    public RemoveDeviceCommand(ReturnAddressHeader<RemoveDeviceResult> header) => Header = header;

    public ReturnAddressHeader<RemoveDeviceResult> Header { get; }
    public required Guid CorrelationId { get; init; }
}

/// <summary>Asks the configurator to open the saved device <see cref="CorrelationId"/> from its files.</summary>
public sealed class OpenDeviceFromFileCommand : Command
{
    public OpenDeviceFromFileCommand(ReturnAddressHeader<OpenDeviceFromFileResult> header) => Header = header;

    public ReturnAddressHeader<OpenDeviceFromFileResult> Header { get; }
    public required Guid CorrelationId { get; init; }
    public required ImmutableArray<string> FileNames { get; init; }
}
