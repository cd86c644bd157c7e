// Contract of the IDE's ConfigurationEditor module (the configurator of extension devices), written as a stand-in because the module's own assembly can't be had.
using System.Collections.Immutable;
using UniformResourceName;

namespace ConfigurationEditor.Messages.CommandResults;

/// <summary>The configurator's answer to AddNewDeviceCommand: the new device's files and URN.</summary>
public sealed class AddNewDeviceResult
{
    public AddNewDeviceResult(Guid correlationId, ImmutableArray<string> fileNames, Urn deviceUrn)
    {
        CorrelationId = correlationId;
        FileNames = fileNames;
        DeviceUrn = deviceUrn;
    }

    public Guid CorrelationId { get; }
    public ImmutableArray<string> FileNames { get; }
    public Urn DeviceUrn { get; }
}

public sealed class RemoveDeviceResult
{
    private RemoveDeviceResult(bool isFailure) => IsFailure = isFailure;

    public bool IsFailure { get; }

    public static RemoveDeviceResult AsSuccess() => new(false);
    public static RemoveDeviceResult AsFailure() => new(true);
}

/// <summary>The configurator's answer to OpenDeviceFromFileCommand: the opened device's name and factory name.</summary>
public sealed class OpenDeviceFromFileResult
{
    private OpenDeviceFromFileResult(bool isFailure, string? deviceName, string? factoryName)
    {
        IsFailure = isFailure;
        DeviceName = deviceName;
        FactoryName = factoryName;
    }

    public bool IsFailure { get; }

    /// <summary>Null when the device could not be opened.</summary>
    public string? DeviceName { get; }

    /// <summary>Null when the device could not be opened.</summary>
    public string? FactoryName { get; }

    public static OpenDeviceFromFileResult AsSuccess(string deviceName, string factoryName) => new(false, deviceName, factoryName);
    public static OpenDeviceFromFileResult AsFailure() => new(true, null, null);
}
