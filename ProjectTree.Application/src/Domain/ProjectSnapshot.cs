/*
 * Captures a whole project for restoring: its id, its metadata, the optional main device snapshot,
 * the target's root component ids and the configurator device snapshots. Device is an Option, so a
 * project without a device holds an empty value instead of null. There is no restore method here;
 * the reader rebuilds the project from these properties.
 */
using FunctionalProgramming;
using ProjectTree.Application.Domain.Project;
using System;


namespace ProjectTree.Application.Domain;

internal sealed class ProjectSnapshot
{
    internal Guid UniqueId { get; }
    internal MetaData MetaData { get; }
    internal Option<DeviceComponentSnapshot> Device { get; }
    internal FList<string> TargetRootComponentIds { get; }
    internal FList<ConfiguratorDeviceComponentSnapshot> ConfiguratorDevices { get; }
    public ProjectSnapshot(Guid uniqueId, MetaData metaData, Option<DeviceComponentSnapshot> device,
        FList<string> targetRootComponentIds, FList<ConfiguratorDeviceComponentSnapshot> configuratorDevices)
    {
        UniqueId = uniqueId;
        MetaData = metaData;
        Device = device;
        TargetRootComponentIds = targetRootComponentIds;
        ConfiguratorDevices = configuratorDevices;
    }
}
