/*
 * Program unit in the project tree that its parent looks up by instance name and turns into one
 * build entry. It holds editor content, file names and a target component id and can be restored
 * from a ProgramComponentSnapshot. Its rename methods return the events to publish instead of
 * raising them.
 */
using System;
using AgentModel;
using FunctionalProgramming;

namespace ProjectTree.Application.Domain.Project;

internal sealed class ProgramComponent : NewProjectComponent, IEditableInstanceName, ISavableComponent, IEditableComponent,
    IComponent<ProgramComponentSnapshot>,
    IBuildableComponent
{
    public ComponentEditorInfo Content { get; }
    public ComponentFileNames FileNames { get; set; }
    internal string TargetComponentId { get; }

    internal ProgramComponent(Guid uniqueId, ComponentEditorInfo content, string instanceName, string targetComponentId, ComponentFileNames fileNames)
        : base(uniqueId, instanceName)
    {
        Content = content;
        TargetComponentId = targetComponentId;
        FileNames = fileNames;
    }

    public ProgramComponent(ProgramComponentSnapshot s) : base(s.UniqueId, s.InstanceName)
    {
        // The snapshot calls the content EditorInfo; restoring copies it along with the file names
        // and the target id.
        Content = s.EditorInfo;
        FileNames = s.FileNames;
        TargetComponentId = s.TargetComponentId;
    }

    public FList<DomainEvent> ChangeInstanceName(string name)
    {
        // Names equal under current-culture comparison produce no event and no change.
        if (string.Equals(InstanceName, name, StringComparison.CurrentCulture))
            return FList.CreateRange<DomainEvent>();

        InstanceName = name;
        return FList.CreateRange<DomainEvent>(
            new Events.ComponentInstanceNameChanged(UniqueId, InstanceName)
        );
    }

    public FList<BuildedProjectComponent> Build(Guid parentComponentUId, Option<string> visualConnectorId)
    {
        // A missing connector id throws InvalidOperationException; the parent id argument is
        // ignored.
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
        if (FileNames == fileNames)
            return FList.CreateRange<DomainEvent>();

        FileNames = fileNames;

        // The event snapshot is taken after the assignment, so listeners see the new file names.
        return FList.CreateRange<DomainEvent>(
            new Events.ComponentRenamed(CreateSnapshot())
        );
    }

    public override ProgramComponentSnapshot CreateSnapshot() => new ProgramComponentSnapshot(UniqueId, InstanceName, Content, FileNames, TargetComponentId);

    /// <summary>
    /// For instance name Main this renders as ProgramComponent [InstanceName=Main].
    /// </summary>
    public override string ToString() => $"{nameof(ProgramComponent)} [{nameof(InstanceName)}={InstanceName}]";
}
