/*
 * A Modbus TCP server interface, a leaf component with no children, that sits in a Modbus slave's
 * port. It keeps its editor content, target id and file names, and can be renamed, have its file
 * names changed, be snapshotted, and build into one entry that references its parent.
 */
using AgentModel;

using FunctionalProgramming;

using ProjectTree.Application.Domain.Events;

namespace ProjectTree.Application.Domain.Project.ModbusSlave;

internal sealed class TcpServerInterface : NewProjectComponent,
    IEditableInstanceName,
    ISavableComponent,
    IEditableComponent,
    IComponent<TcpServerInterfaceSnapshot>,
    IBuildableComponent
{
    public ComponentEditorInfo Content { get; }
    public ComponentFileNames FileNames { get; set; }
    private string TargetComponentId { get; }

    internal TcpServerInterface(Guid uniqueId, ComponentEditorInfo content, string instanceName, string targetComponentId, ComponentFileNames fileNames)
        : base(uniqueId, instanceName)
    {
        Content = content;
        TargetComponentId = targetComponentId;
        FileNames = fileNames;
    }

    public override TcpServerInterfaceSnapshot CreateSnapshot() => new(
        uniqueId: UniqueId,
        instanceName: InstanceName,
        editorInfo: Content,
        fileNames: FileNames,
        targetComponentId: TargetComponentId);

    public FList<DomainEvent> ChangeInstanceName(string name)
    {
        // Names equal under the current culture change nothing and return an empty list.
        if (string.Equals(InstanceName, name, StringComparison.CurrentCulture))
        {
            return [];
        }

        InstanceName = name;

        return [
            new ComponentInstanceNameChanged(UniqueId, InstanceName)
            ];
    }

    /// <summary>
    /// Always yields exactly one entry whose parent is parentComponentUId and which has no
    /// connector. The visualConnectorId argument is ignored.
    /// </summary>
    public FList<BuildedProjectComponent> Build(Guid parentComponentUId, Option<string> visualConnectorId)
        => Prelude.Some(FList<BuildedProjectComponent>.Empty)
        .Map(list => list.AddFirst(new BuildedProjectComponent(
            UniqueId,
            Content.PluginUrn,
            TargetComponentId,
            parentComponentUId,
            Prelude.None)))
        .Unwrap();

    public FList<DomainEvent> ChangeFileNames(ComponentFileNames fileNames)
    {
        // The names are assigned before CreateSnapshot, so the ComponentRenamed event already
        // reflects them. An equal value returns no event.
        if (FileNames == fileNames)
        {
            return [];
        }

        FileNames = fileNames;

        return [
            new ComponentRenamed(CreateSnapshot())
            ];
    }
}
