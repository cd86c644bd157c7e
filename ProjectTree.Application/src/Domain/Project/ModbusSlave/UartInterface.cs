/*
 * A UART interface of a Modbus slave, a leaf with no children. It holds editor content, a public
 * target id and file names. Renames and file-name changes are ignored when nothing differs and
 * otherwise return one event. Build turns it into a single entry tied to its parent.
 */
using AgentModel;

using FunctionalProgramming;

using ProjectTree.Application.Domain.Events;

namespace ProjectTree.Application.Domain.Project.ModbusSlave;

internal sealed class UartInterface : NewProjectComponent,
    IEditableInstanceName,
    ISavableComponent,
    IEditableComponent,
    IComponent<UartInterfaceSnapshot>,
    IBuildableComponent
{
    public ComponentEditorInfo Content { get; }
    public ComponentFileNames FileNames { get; set; }
    public string TargetComponentId { get; }

    internal UartInterface(Guid uniqueId, ComponentEditorInfo content, string instanceName, string targetComponentId, ComponentFileNames fileNames)
        : base(uniqueId, instanceName)
    {
        Content = content;
        TargetComponentId = targetComponentId;
        FileNames = fileNames;
    }

    public override UartInterfaceSnapshot CreateSnapshot() => new(
        uniqueId: UniqueId,
        instanceName: InstanceName,
        editorInfo: Content,
        fileNames: FileNames,
        targetComponentId: TargetComponentId);

    public FList<DomainEvent> ChangeInstanceName(string name)
    {
        // Names equal under the current culture leave the name as is and return an empty list.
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
    /// Always exactly one entry, parented to parentComponentUId and with no connector. The
    /// visualConnectorId argument is ignored, so the slave passes None here.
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
        // The names are assigned before CreateSnapshot so that ComponentRenamed carries the new
        // names. Equal names give no event.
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
