/*
 * Stores a function block node's id, name, editor content, target component id and file names, and
 * restores it as a new FunctionBlockComponent.
 */
using ProjectTree.Application.Domain.Project;
using System;

namespace ProjectTree.Application.Domain;

internal class FunctionBlockComponentSnapshot : NewProjectComponentSnapshot
{
    internal ComponentEditorInfo Content { get; }
    internal ComponentFileNames FileNames { get; }
    internal string TargetComponentId { get; }

    internal FunctionBlockComponentSnapshot(Guid uniqueId,
        string instanceName,
        ComponentEditorInfo content,
        string targetComponentId,
        ComponentFileNames fileNames) : base(uniqueId, instanceName)
    {
        Content = content;
        TargetComponentId = targetComponentId;
        FileNames = fileNames;
    }

    /// <summary>
    /// The component expects Content before InstanceName, while this snapshot's constructor takes
    /// the name first.
    /// </summary>
    public override FunctionBlockComponent CreateComponent() => new(UniqueId, Content, InstanceName, TargetComponentId, FileNames);
}
