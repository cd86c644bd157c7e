/*
 * Function block unit in the project tree that keeps its editor content, target component id and
 * file names, and whose mutators return domain events instead of raising them. Renaming the
 * instance or the files changes state only when the new value differs. Build turns the block into
 * a single build entry tied to the parent's visual connector.
 */
using System;
using AgentModel;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Events;

namespace ProjectTree.Application.Domain.Project;

internal sealed class FunctionBlockComponent : NewProjectComponent, IEditableInstanceName, ISavableComponent, IEditableComponent, IBuildableComponent
{
    public ComponentEditorInfo Content { get; }
    public ComponentFileNames FileNames { get; set; }
    public string TargetComponentId { get; }

    public override FunctionBlockComponentSnapshot CreateSnapshot()
        => new FunctionBlockComponentSnapshot(UniqueId, InstanceName, Content, TargetComponentId, FileNames);

    internal FunctionBlockComponent(Guid uniqueId, ComponentEditorInfo content, string instanceName, string targetComponentId, ComponentFileNames fileNames)
        : base(uniqueId, instanceName)
    {
        Content = content;
        TargetComponentId = targetComponentId;
        FileNames = fileNames;
    }

    internal FunctionBlockComponent(FunctionComponentSnapshot snapshot) : base(snapshot.UniqueId, snapshot.InstanceName)
    {
        Content = snapshot.Content;
        TargetComponentId = snapshot.TargetComponentId;
        FileNames = snapshot.FileNames;
    }

    public FList<DomainEvent> ChangeInstanceName(string name)
    {
        // The comparison uses the current culture, and an unchanged name yields an empty event
        // list and no state change.
        if (string.Equals(InstanceName, name, StringComparison.CurrentCulture))
            return FList.CreateRange<DomainEvent>();

        InstanceName = name;

        return FList.CreateRange<DomainEvent>(new ComponentInstanceNameChanged(UniqueId, InstanceName));
    }

    public FList<BuildedProjectComponent> Build(Guid parentComponentUId, Option<string> visualConnectorId)
    {
        // The connector id is required: None throws InvalidOperationException. parentComponentUId
        // is not used, and the fourth argument of the entry is left None.
        return visualConnectorId.ThrowIfNone<InvalidOperationException>().Map(connectorId =>
            FList<BuildedProjectComponent>.Empty.AddFirst(
                new BuildedProjectComponent(
                    UniqueId,
                    Content.PluginUrn,
                    TargetComponentId,
                    Prelude.None,
                    connectorId
                )
            )
        ).Unwrap();
    }

    public FList<DomainEvent> ChangeFileNames(ComponentFileNames fileNames)
    {
        // The == comparison decides whether anything changed. The ComponentRenamed event carries a
        // snapshot taken after the assignment, so it holds the new names.
        if (FileNames == fileNames)
            return FList.CreateRange<DomainEvent>();

        FileNames = fileNames;

        return FList.CreateRange<DomainEvent>(new ComponentRenamed(CreateSnapshot()));
    }
}
