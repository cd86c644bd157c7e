/*
 * Models a program entry in the project tree holding editor content, a target id and file names.
 * It can be rebuilt from a snapshot, renamed, snapshotted and built into one record tied to a
 * visual connector.
 */
using FunctionalProgramming;

namespace ProjectTree.Application.Domain.Project;

internal sealed class ProgramComponent : NewProjectComponent, IEditableInstanceName, ISavableComponent,
    IEditableComponent, IComponent<ProgramComponentSnapshot>, IBuildableComponent
{
    public ComponentEditorInfo Content { get; }
    public ComponentFileNames FileNames { get; set; }
    internal string TargetComponentId { get; }

    internal ProgramComponent(Guid uniqueId, ComponentEditorInfo content, string name,
        string targetComponentId, ComponentFileNames fileNames) : base(uniqueId, name)
    {
        Content = content;
        TargetComponentId = targetComponentId;
        FileNames = fileNames;
    }

    /// <summary>
    /// Rebuilds from a snapshot; the editor content is read from its EditorInfo property.
    /// </summary>
    public ProgramComponent(ProgramComponentSnapshot s) : base(s.UniqueId, s.Name)
    {
        Content = s.EditorInfo;
        FileNames = s.FileNames;
        TargetComponentId = s.TargetComponentId;
    }

    public bool ChangeInstanceName(string name)
    {
        // Current-culture comparison; an identical name returns false and leaves Name as it was.
        if (string.Equals(Name, name, StringComparison.CurrentCulture))
        {
            return false;
        }

        Name = name;
        return true;
    }

    public FList<BuildedProjectComponent> Build(Guid parentComponentUId, Option<string> visualConnectorId)
    {
        // No connector id throws InvalidOperationException; otherwise the result holds a single
        // record with parent None and the given connector.
        return visualConnectorId.IfNone(() => throw new InvalidOperationException())
            .Map(connectorId => FList<BuildedProjectComponent>.Empty.AddFirst(new BuildedProjectComponent(UniqueId,
                Content.PluginUrn, TargetComponentId, Prelude.None, connectorId)))
            .Unwrap();
    }

    public override ProgramComponentSnapshot CreateSnapshot()
    {
        return new (UniqueId, Name, Content, this.FileNames, TargetComponentId);
    }
    
    /// <summary>
    /// A program named Main prints as "ProgramComponent [Name=Main]".
    /// </summary>
    public override string ToString()
    {
        return string.Format("{0} [{1}={2}]", nameof(ProgramComponent), nameof(Name), Name);
    }
}
