/*
 * Holds everything needed to rebuild a device component: editor content, file names, target ids,
 * modification name, connection settings, visual connector id, and optional snapshots of its task
 * manager, POU and communications children. CreateComponent passes the whole snapshot to
 * DeviceComponent.
 */
using FunctionalProgramming;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain;

internal sealed class DeviceComponentSnapshot : NewProjectComponentSnapshot
{
    public ComponentEditorInfo Content { get; }

    public string ModificationName { get; }

    public ComponentFileNames FileNames { get; }

    public string TargetComponentId { get; }

    /// <summary>
    /// Option because a device may lack a task manager; the POU and communications children below
    /// are optional in the same way.
    /// </summary>
    public Option<TaskManagerComponentSnapshot> TaskManagerComponent { get; }

    public Option<PouComponentSnapshot> PouComponent { get; }

    public Option<CommunicationsComponentSnapshot> CommunicationComponent { get; }

    public string TargetUniqueId { get; }

    /// <summary>
    /// Unlike the child components, connection settings are always present and not wrapped in
    /// Option.
    /// </summary>
    public ConnectionSettingsSnapshot ConnectionSettings { get; }

    public string VisualConnectorId { get; }

    /// <summary>
    /// The parameter order differs from the property order. For example, communicationComponent
    /// comes before modificationName, and pouComponent before taskManagerComponent. Positional
    /// callers must follow this signature, not the property list; swapping two string arguments
    /// such as modificationName and targetUniqueId would compile but store wrong values.
    /// </summary>
    public DeviceComponentSnapshot(
        Guid uniqueId, 
        ComponentEditorInfo content, 
        string name, 
        ComponentFileNames fileNames, 
        string targetComponentId, 
        Option<CommunicationsComponentSnapshot> communicationComponent, 
        string modificationName, 
        string targetUniqueId, 
        ConnectionSettingsSnapshot connectionSettings,
        Option<PouComponentSnapshot> pouComponent,
        Option<TaskManagerComponentSnapshot> taskManagerComponent,
        string visualConnectorId) : base(
        uniqueId, 
        name)
    {
        Content = content;
        FileNames = fileNames;
        TargetComponentId = targetComponentId;
        CommunicationComponent = communicationComponent;
        ModificationName = modificationName;
        TargetUniqueId = targetUniqueId;
        ConnectionSettings = connectionSettings;
        PouComponent = pouComponent;
        TaskManagerComponent = taskManagerComponent;
        VisualConnectorId = visualConnectorId;
    }

    public override DeviceComponent CreateComponent()
    {
        return new DeviceComponent(this);
    }
}
