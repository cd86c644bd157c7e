/*
 * Stores a function node's id, name, editor content, target component id and file names, and
 * restores it as a new FunctionComponent.
 */
using ProjectTree.Application.Domain.Project;
using System;

namespace ProjectTree.Application.Domain;

internal sealed class FunctionComponentSnapshot : NewProjectComponentSnapshot
{
    internal ComponentEditorInfo Content { get; }
    internal ComponentFileNames FileNames { get; }
    internal string TargetComponentId { get; }

    internal FunctionComponentSnapshot(Guid uniqueId,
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
    /// The component expects Content before InstanceName, the reverse of this snapshot's
    /// constructor.
    /// </summary>
    public override FunctionComponent CreateComponent() => new(UniqueId, Content, InstanceName, TargetComponentId, FileNames);
}
