// Contract of the IDE's ProjectBuilding module (the builder of the project for the device), written as a stand-in because the module's own assembly can't be had.
using System.Collections.Immutable;
using MessageBus;
using MessageBus.MessageHeaders;
using ProjectBuilding.Messages.CommandResults;
using ProjectComponent = PluginsBridge.Messages.ProjectComponent;

namespace ProjectBuilding.Messages.Commands;

/// <summary>Asks the builder to build the project <see cref="ProjectFileName"/> for its device target.</summary>
public sealed class BuildProjectCommand : Command
{
    public BuildProjectCommand(
        ReturnAddressHeader<BuildProjectResult> header,
        ImmutableArray<BuildableProjectComponent> components,
        Guid projectUId,
        string targetUId,
        string targetVersion,
        string projectFileName,
        string revision)
    {
        Header = header;
        Components = components;
        ProjectUId = projectUId;
        TargetUId = targetUId;
        TargetVersion = targetVersion;
        ProjectFileName = projectFileName;
        Revision = revision;
    }

    public ReturnAddressHeader<BuildProjectResult> Header { get; }
    public ImmutableArray<BuildableProjectComponent> Components { get; }
    public Guid ProjectUId { get; }
    public string TargetUId { get; }
    public string TargetVersion { get; }
    public string ProjectFileName { get; }

    /// <summary>The revision GenerateProjectRevisionCommand gave for these components.</summary>
    public string Revision { get; }
}

/// <summary>Asks the builder for the revision of the project made of <see cref="Components"/>.</summary>
public sealed class GenerateProjectRevisionCommand : Command
{
    public GenerateProjectRevisionCommand(ReturnAddressHeader<GenerateProjectRevisionResult> header,
        ImmutableArray<ProjectComponent> components)
    {
        Header = header;
        Components = components;
    }

    public ReturnAddressHeader<GenerateProjectRevisionResult> Header { get; }
    public ImmutableArray<ProjectComponent> Components { get; }
}
