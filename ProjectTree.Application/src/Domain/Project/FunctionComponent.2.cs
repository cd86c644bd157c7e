/*
 * Models a function entry in the project tree holding editor content, a target id and file names.
 * It can be renamed, snapshotted and turned into a build record. Build yields a single record tied
 * to a visual connector, so a caller that supplies no connector gets an exception instead of a
 * record.
 */
using FunctionalProgramming;

namespace ProjectTree.Application.Domain.Project;

internal sealed class FunctionComponent : NewProjectComponent, IEditableInstanceName, ISavableComponent, IEditableComponent, IBuildableComponent
{
    public ComponentEditorInfo Content { get; }
    public ComponentFileNames FileNames { get; set; }
    public string TargetComponentId { get; }

    internal FunctionComponent(Guid uniqueId, ComponentEditorInfo content, string name, 
        string targetComponentId, ComponentFileNames fileNames) : base(uniqueId, name)
    {
        Content = content;
        TargetComponentId = targetComponentId;
        FileNames = fileNames;
    }
    
    /// <summary>
    /// Rebuilds a component from its snapshot, restoring identity and name through the base before
    /// copying the other three values.
    /// </summary>
    internal FunctionComponent(FunctionComponentSnapshot snapshot) : base(snapshot.UniqueId, snapshot.Name)
    {
        Content = snapshot.Content;
        TargetComponentId = snapshot.TargetComponentId;
        FileNames = snapshot.FileNames;
    }

    public override FunctionComponentSnapshot CreateSnapshot()
    {
        return new FunctionComponentSnapshot(UniqueId, Name, Content, TargetComponentId, this.FileNames);
    }

    public bool ChangeInstanceName(string name)
    {
        // Current-culture comparison; returns false and changes nothing when the name is the same.
        if (string.Equals(Name, name, StringComparison.CurrentCulture))
        {
            return false;
        }

        Name = name;
        return true;
    }

    public FList<BuildedProjectComponent> Build(Guid parentComponentUId, Option<string> visualConnectorId)
    {
        // Throws InvalidOperationException when no connector id is given; otherwise returns one
        // record with its parent id set to None.
        return visualConnectorId.IfNone(() => throw new InvalidOperationException())
            .Map(connectorId => FList<BuildedProjectComponent>.Empty
                .AddFirst(new BuildedProjectComponent(UniqueId, Content.PluginUrn, TargetComponentId,
                    Prelude.None, connectorId)))
            .Unwrap();
    }
}
