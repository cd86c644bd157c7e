/*
 * Holds a function block component's id, name, editor content, target component id and file names,
 * and rebuilds the component from them.
 */
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain;

internal class FunctionBlockComponentSnapshot : NewProjectComponentSnapshot
{
    internal ComponentEditorInfo Content { get; }

    internal ComponentFileNames FileNames { get; }

    internal string TargetComponentId { get; }

    internal FunctionBlockComponentSnapshot(Guid uniqueId, string name, ComponentEditorInfo content, string targetComponentId, ComponentFileNames fileNames) : base(uniqueId, name)
    {
        Content = content;
        TargetComponentId = targetComponentId;
        FileNames = fileNames;
    }

    public override FunctionBlockComponent CreateComponent()
    {
        // The component constructor takes content before name, while this snapshot's constructor
        // takes name before content; keep each order straight when changing either side.
        return new FunctionBlockComponent(UniqueId, Content, Name, TargetComponentId, FileNames);
    }
}
