/*
 * Captures a device target's metadata, components, groups, visual connectors, modifications and
 * the file names it uses for project writing and hot reload as one immutable object. It has no
 * restore method of its own, so whatever rebuilds the target reads these properties.
 */
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Domain.Project;
using FunctionalProgramming;

namespace ProjectTree.Application.Domain;

internal sealed class DeviceTargetSnapshot
{
    internal Metadata Metadata { get; }
    internal FList<Component> Components { get; }
    internal FList<Group> Groups { get; }
    internal string FileName { get; }
    internal FList<BaseVisualConnector> VisualConnectors { get; }
    internal FList<Modification> Modifications { get; }
    internal FileNamesForProjectWriting ProjectWritingFileNames { get; }
    internal HotReloadFileName HotReloadFileName { get; }

    /// <summary>
    /// Internal, so only this assembly creates these snapshots. Every argument is stored exactly as
    /// passed, with no null or consistency checks.
    /// </summary>
    internal DeviceTargetSnapshot(Metadata metadata,
        FList<Component> components,
        FList<Group> groups,
        string fileName,
        FList<BaseVisualConnector> visualConnectors,
        FList<Modification> modifications,
        FileNamesForProjectWriting projectWritingFileNames,
        HotReloadFileName hotReloadFileName)
    {
        Metadata = metadata;
        Components = components;
        Groups = groups;
        FileName = fileName;
        VisualConnectors = visualConnectors;
        Modifications = modifications;
        ProjectWritingFileNames = projectWritingFileNames;
        HotReloadFileName = hotReloadFileName;
    }
}
