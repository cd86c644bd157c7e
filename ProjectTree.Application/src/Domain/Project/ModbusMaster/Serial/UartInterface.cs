/*
 * Models a serial UART interface as a leaf project component that connects beneath a serial
 * master. Build returns exactly one entry whose parent is parentComponentUId and whose connector
 * is always None, whatever visualConnectorId holds. The two rename methods share one rule: an
 * unchanged value returns an empty event list and leaves state alone, while a new value is stored
 * first and then reported in an event. For file names, that event carries a fresh snapshot.
 */
using AgentModel;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Events;

namespace ProjectTree.Application.Domain.Project.ModbusMaster.Serial;

internal sealed class UartInterface : NewProjectComponent,
    IBuildableComponent,
    ISavableComponent,
    IEditableInstanceName,
    IEditableComponent
{
    public ComponentEditorInfo Content { get; }

    private string TargetComponentId { get; }

    public ComponentFileNames FileNames { get; set; }

    internal UartInterface(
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

    public override SerialUartInterfaceSnapshot CreateSnapshot()
    {
        return new SerialUartInterfaceSnapshot(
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
        // An unchanged name under a current-culture comparison raises no event.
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
