// Contract of the IDE's JalmenexAlta module (the IDE shell: project tree view, editor tabs, dialogs), written as a stand-in because the module's own assembly can't be had.
using System.Collections.Immutable;
using MessageBus;

namespace JalmenexAlta.Messages.Events;

/// <summary>A project is being built from its file; the shell shows it as loading.</summary>
public sealed class ProjectCreationStartedEvent : Event
{
    public ProjectCreationStartedEvent(IEnumerable<DeviceTarget> deviceTargets, string projectFileName, Guid? projectUId = null)
    {
        DeviceTargets = [.. deviceTargets];
        ProjectFileName = projectFileName;
        ProjectUId = projectUId;
    }

    public ImmutableArray<DeviceTarget> DeviceTargets { get; }
    public string ProjectFileName { get; }

    /// <summary>The project's UId, where the sender has read it already.</summary>
    public Guid? ProjectUId { get; }
}

/// <summary>The project has been built from its file.</summary>
public sealed class ProjectCreationEndedEvent : Event;
