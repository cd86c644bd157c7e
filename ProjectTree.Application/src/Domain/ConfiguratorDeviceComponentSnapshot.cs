/*
 * Snapshot of a configurator device component that holds file names, a URN and a display name,
 * along with the id and instance name from the base.
 */
using System;
using UniformResourceName;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain;

internal sealed class ConfiguratorDeviceComponentSnapshot : NewProjectComponentSnapshot
{
    public ConfiguratorDeviceComponentSnapshot(Guid uniqueId, string instanceName, ComponentFileNames fileNames, Urn urn, string displayName) : base(uniqueId, instanceName)
    {
        FileNames = fileNames;
        Urn = urn;
        DisplayName = displayName;
    }

    public ComponentFileNames FileNames { get; }
    public Urn Urn { get; }
    public string DisplayName { get; }

    /// <summary>
    /// Builds a new ConfiguratorDeviceComponent from the stored values on every call; the override
    /// narrows the return type to that concrete component.
    /// </summary>
    public override ConfiguratorDeviceComponent CreateComponent()
    {
        return new(UniqueId, InstanceName, FileNames, Urn, DisplayName);
    }
}
