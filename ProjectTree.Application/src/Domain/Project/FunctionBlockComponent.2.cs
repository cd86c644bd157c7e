/*
 * Models a function-block entry in the project tree that keeps its editor content, target id and
 * file names. It can be renamed, snapshotted and turned into a build record. Build gives back a
 * single record tied to a visual connector. CreateSnapshot and the snapshot constructor carry the
 * identity, name and those three values out and back in.
 */
using FunctionalProgramming;

namespace ProjectTree.Application.Domain.Project;

internal sealed class FunctionBlockComponent : NewProjectComponent, IEditableInstanceName, ISavableComponent, IEditableComponent, IBuildableComponent
{
    public ComponentEditorInfo Content { get; }
    public ComponentFileNames FileNames { get; set; }
    public string TargetComponentId { get; }
    public override FunctionBlockComponentSnapshot CreateSnapshot()
    {
        return new FunctionBlockComponentSnapshot(UniqueId, Name, Content, TargetComponentId, this.FileNames);
    }

    internal FunctionBlockComponent(Guid uniqueId, ComponentEditorInfo content, string name,
        string targetComponentId, ComponentFileNames fileNames) : base(uniqueId, name)
    {
        Content = content;
        TargetComponentId = targetComponentId;
        FileNames = fileNames;
    }

    /// <summary>
    /// Restores identity and name through the base, then copies content, target id and file names
    /// unchanged from the snapshot.
    /// </summary>
    internal FunctionBlockComponent(FunctionComponentSnapshot snapshot) : base(snapshot.UniqueId, snapshot.Name)
    {
        Content = snapshot.Content;
        TargetComponentId = snapshot.TargetComponentId;
        FileNames = snapshot.FileNames;
    }

    public bool ChangeInstanceName(string name)
    {
        // Sameness uses current-culture rules; an unchanged name returns false and leaves Name
        // untouched, so callers can skip follow-up work.
        if (string.Equals(Name, name, StringComparison.CurrentCulture))
        {
            return false;
        }

        Name = name;
        return true;
    }

    public FList<BuildedProjectComponent> Build(Guid parentComponentUId, Option<string> visualConnectorId)
    {
        // A missing connector id throws InvalidOperationException; otherwise the result holds
        // exactly one record with no parent id, tied to the given connector.
        return visualConnectorId.IfNone(() => throw new InvalidOperationException())
            .Map(connectorId => FList<BuildedProjectComponent>.Empty
                .AddFirst(new BuildedProjectComponent(UniqueId, Content.PluginUrn, TargetComponentId,
                    Prelude.None, connectorId)))
            .Unwrap();
    }
}
