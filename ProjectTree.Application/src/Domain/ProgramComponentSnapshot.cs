/*
 * Stores a program node's id, name, editor info, file names and target component id, and restores
 * it as a new ProgramComponent.
 */
using ProjectTree.Application.Domain.Project;
using System;

namespace ProjectTree.Application.Domain;
internal sealed class ProgramComponentSnapshot : NewProjectComponentSnapshot
{
    public ComponentEditorInfo EditorInfo { get; }
    internal ComponentFileNames FileNames { get; }
    public string TargetComponentId { get; }

    internal ProgramComponentSnapshot(Guid uniqueId, string instanceName, ComponentEditorInfo editorInfo, ComponentFileNames fileNames, string targetComponentId) : base(uniqueId, instanceName)
    {
        EditorInfo = editorInfo;
        FileNames = fileNames;
        TargetComponentId = targetComponentId;
    }

    /// <summary>
    /// The component takes EditorInfo before InstanceName and TargetComponentId before FileNames,
    /// unlike this snapshot's constructor.
    /// </summary>
    public override ProgramComponent CreateComponent() => new(UniqueId, EditorInfo, InstanceName, TargetComponentId, FileNames);
}
