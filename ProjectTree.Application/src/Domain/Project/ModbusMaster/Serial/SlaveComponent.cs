/*
 * Models a serial Modbus slave as a leaf project component with no children of its own. Build
 * always yields one entry that names parentComponentUId as its parent and carries no visual
 * connector, ignoring the visualConnectorId argument; when a serial master builds it, that parent
 * is the master's UniqueId. ChangeInstanceName and ChangeFileNames change state in place and
 * return the events to publish, which is empty when the new value equals the current one. The
 * rename event embeds a snapshot taken after the change.
 */
using AgentModel;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Events;

namespace ProjectTree.Application.Domain.Project.ModbusMaster.Serial;

internal sealed class SlaveComponent : NewProjectComponent,
    IBuildableComponent,
    ISavableComponent,
    IEditableInstanceName,
    IEditableComponent
{
    public ComponentEditorInfo Content { get; }

    private string TargetComponentId { get; }

    public ComponentFileNames FileNames { get; set; }

    internal SlaveComponent(
        Guid uniqueId,
        ComponentEditorInfo content,
        string instanceName,
        string targetComponentId,
        ComponentFileNames fileNames) : base(uniqueId, instanceName)
    {
        Content = content;
        TargetComponentId = targetComponentId;
        FileNames = fileNames;
    }

    public override SerialSlaveComponentSnapshot CreateSnapshot()
    {
        return new SerialSlaveComponentSnapshot(
            UniqueId,
            InstanceName,
            Content,
            TargetComponentId,
            FileNames);
    }

    public FList<BuildedProjectComponent> Build(Guid parentComponentUId, Option<string> visualConnectorId)
    {
        return Prelude.Some(FList<BuildedProjectComponent>.Empty)
            .Map(list => list.AddFirst(new BuildedProjectComponent(
                UniqueId,
                Content.PluginUrn,
                TargetComponentId,
                Prelude.Some(parentComponentUId),
                Option<string>.None)))
            .Unwrap();
    }

    public FList<DomainEvent> ChangeInstanceName(string name)
    {
        // Names that are equal under a current-culture comparison count as unchanged, so no event
        // is raised.
        if (string.Equals(InstanceName, name, StringComparison.CurrentCulture))
        {
            return FList.CreateRange<DomainEvent>();
        }

        InstanceName = name;
        return FList.CreateRange<DomainEvent>(new ComponentInstanceNameChanged(UniqueId, InstanceName));
    }

    public FList<DomainEvent> ChangeFileNames(ComponentFileNames fileNames)
    {
        if (FileNames == fileNames)
        {
            return FList.CreateRange<DomainEvent>();
        }

        FileNames = fileNames;
        return FList.CreateRange<DomainEvent>(new ComponentRenamed(CreateSnapshot()));
    }
}
