/*
 * Function unit in the project tree, built either from explicit values or from a
 * FunctionComponentSnapshot, that holds editor content, a target component id and file names.
 * Instance-name and file-name changes return at most one domain event for the caller to publish.
 * Build yields one build entry for the parent's connector.
 */
using System;
using AgentModel;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Events;

namespace ProjectTree.Application.Domain.Project;

internal sealed class FunctionComponent : NewProjectComponent, IEditableInstanceName, ISavableComponent,
    IEditableComponent, IBuildableComponent
{
    internal FunctionComponent(Guid uniqueId, ComponentEditorInfo content, string instanceName,
        string targetComponentId, ComponentFileNames fileNames)
        : base(uniqueId, instanceName)
    {
        Content = content;
        TargetComponentId = targetComponentId;
        FileNames = fileNames;
    }

    /// <summary>
    /// Restores the component from a saved snapshot. CreateSnapshot produces the same shape, so a
    /// round trip keeps the id, name, content, target and file names.
    /// </summary>
    internal FunctionComponent(FunctionComponentSnapshot snapshot) : base(snapshot.UniqueId, snapshot.InstanceName)
    {
        Content = snapshot.Content;
        TargetComponentId = snapshot.TargetComponentId;
        FileNames = snapshot.FileNames;
    }

    public ComponentEditorInfo Content { get; }
    public ComponentFileNames FileNames { get; set; }
    public string TargetComponentId { get; }

    public override FunctionComponentSnapshot CreateSnapshot() =>
        new FunctionComponentSnapshot(UniqueId, InstanceName, Content, TargetComponentId, FileNames);

    public FList<DomainEvent> ChangeInstanceName(string name)
    {
        if (string.Equals(InstanceName, name, StringComparison.CurrentCulture))
            return FList.CreateRange<DomainEvent>();

        InstanceName = name;
        return FList.CreateRange<DomainEvent>(new ComponentInstanceNameChanged(UniqueId, InstanceName));
    }

    public FList<BuildedProjectComponent> Build(Guid parentComponentUId, Option<string> visualConnectorId)
    {
        // A missing connector id throws InvalidOperationException. Otherwise the result always
        // holds exactly one entry with this unit's id, plugin URN and target id.
        return visualConnectorId.ThrowIfNone<InvalidOperationException>()
            .Map(connectorId =>
                FList<BuildedProjectComponent>.Empty.AddFirst(new BuildedProjectComponent(
                    UniqueId,
                    Content.PluginUrn,
                    TargetComponentId,
                    Prelude.None,
                    connectorId
                ))
            ).Unwrap();
    }

    public FList<DomainEvent> ChangeFileNames(ComponentFileNames fileNames)
    {
        // Equal names leave state untouched and return no events.
        if (FileNames == fileNames)
            return FList.CreateRange<DomainEvent>();

        FileNames = fileNames;
        return FList.CreateRange<DomainEvent>(new ComponentRenamed(CreateSnapshot()));
    }
}
