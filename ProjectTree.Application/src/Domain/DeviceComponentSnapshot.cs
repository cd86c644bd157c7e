/*
 * Holds the restorable state of the device node: its editor content, file names, target and
 * modification ids, connection settings, and the optional snapshots of its task-manager,
 * program-unit and communications children. It only carries data; CreateComponent passes the whole
 * object to DeviceComponent, which does the rebuilding. The children are Option values, so a
 * device that lacks one restores with that child absent rather than null.
 */
using FunctionalProgramming;
using ProjectTree.Application.Domain.Project;
using System;

using static FunctionalProgramming.Prelude;

namespace ProjectTree.Application.Domain;

internal sealed class DeviceComponentSnapshot : NewProjectComponentSnapshot
{
    public ComponentEditorInfo Content { get; }
    public string ModificationId { get; }
    public ComponentFileNames FileNames { get; }
    public string TargetComponentId { get; }
    public Option<TaskManagerComponentSnapshot> TaskManagerComponent { get; }
    public Option<PouComponentSnapshot> PouComponent { get; }
    public Option<CommunicationsComponentSnapshot> CommunicationComponent { get; }
    public string TargetUniqueId { get; }
    public ConnectionSettingsSnapshot ConnectionSettings { get; }

    public string VisualConnectorId { get; }

    /// <summary>
    /// The parameter order differs from the property order, for example communications comes before
    /// modificationId and pouComponent comes before taskManagerComponent. Several neighbouring
    /// parameters are strings, so swapped arguments still compile.
    /// </summary>
    public DeviceComponentSnapshot(Guid uniqueId,
        ComponentEditorInfo content,
        string instanceName,
        ComponentFileNames fileNames,
        string targetComponentId,
        Option<CommunicationsComponentSnapshot> communicationComponent,
        string modificationId,
        string targetUniqueId,
        ConnectionSettingsSnapshot connectionSettings,
        Option<PouComponentSnapshot> pouComponent,
        Option<TaskManagerComponentSnapshot> taskManagerComponent,
        string visualConnectorId) : base(uniqueId, instanceName)
    {
        Content = content;
        FileNames = fileNames;
        TargetComponentId = targetComponentId;
        CommunicationComponent = communicationComponent;
        ModificationId = modificationId;
        TargetUniqueId = targetUniqueId;
        ConnectionSettings = connectionSettings;
        PouComponent = pouComponent;
        TaskManagerComponent = taskManagerComponent;
        VisualConnectorId = visualConnectorId;
    }

    /// <summary>
    /// The snapshot is passed whole, so a property added here has to be read by the DeviceComponent
    /// constructor to take effect.
    /// </summary>
    public override DeviceComponent CreateComponent() => new(this);
}
