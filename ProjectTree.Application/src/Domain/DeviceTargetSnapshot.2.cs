/*
 * Bundles a device target's state into one immutable value: metadata, components, groups, file
 * name, visual connectors, modifications, file names for project writing and the hot reload file
 * name. Unlike the component snapshots it has no method to rebuild anything and only holds the
 * values.
 */
using FunctionalProgramming;
using ProjectTree.Application.Domain.DeviceTarget;

namespace ProjectTree.Application.Domain;

internal sealed class DeviceTargetSnapshot(
    Metadata metadata,
    FList<DeviceTarget.Component> components,
    FList<Group> groups,
    string fileName,
    FList<BaseVisualConnector> visualConnectors,
    FList<Modification> modifications,
    FileNamesForProjectWriting projectWritingFileNames,
    HotReloadFileName hotReloadFileName
    )
{
    internal Metadata Metadata { get; } = metadata;

    /// <summary>
    /// Getter-only properties are set once from the primary constructor and cannot be replaced
    /// afterwards.
    /// </summary>
    internal FList<DeviceTarget.Component> Components { get; } = components;

    internal FList<Group> Groups { get; } = groups;

    internal string FileName { get; } = fileName;

    internal FList<BaseVisualConnector> VisualConnectors { get; } = visualConnectors;

    internal FList<Modification> Modifications { get; } = modifications;

    internal FileNamesForProjectWriting ProjectWritingFileNames { get; } = projectWritingFileNames;

    internal HotReloadFileName HotReloadFileName { get; } = hotReloadFileName;
}
