/*
 * A slave under a Modbus TCP master, a leaf with no children. It keeps editor content, a public
 * target id and file names. Renames and file-name changes do nothing for unchanged input and
 * otherwise return one event. Build emits a single entry referencing the master passed in.
 */
using AgentModel;

using FunctionalProgramming;

using ProjectTree.Application.Domain.Events;

namespace ProjectTree.Application.Domain.Project.ModbusMaster.Tcp;

internal sealed class SlaveComponent : NewProjectComponent,
    ISavableComponent,
    IEditableComponent,
    IEditableInstanceName,
    IComponent<TcpSlaveComponentSnapshot>,
    IBuildableComponent
{
    public ComponentEditorInfo Content { get; }
    public ComponentFileNames FileNames { get; set; }
    public string TargetComponentId { get; }

    internal SlaveComponent(Guid uniqueId, ComponentEditorInfo content, string instanceName, string targetComponentId, ComponentFileNames fileNames)
        : base(uniqueId, instanceName)
    {
        Content = content;
        TargetComponentId = targetComponentId;
        FileNames = fileNames;
    }

    public override TcpSlaveComponentSnapshot CreateSnapshot() => new(
        uniqueId: UniqueId,
        instanceName: InstanceName,
        content: Content,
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
    /// Always exactly one entry, with parentComponentUId as parent and no connector. The
    /// visualConnectorId argument is ignored, matching the master passing None.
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
        // The names are assigned before CreateSnapshot, so ComponentRenamed carries the new names.
        // Equal names return no event.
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
