/*
 * Stores a task node together with the snapshot of its program-link port, so restoring a task also
 * restores its links. The rebuilt ProgramLinkPort goes to TaskComponent right after the id, before
 * the content and the name.
 */
using ProjectTree.Application.Domain.Project;
using System;

namespace ProjectTree.Application.Domain;

internal sealed class TaskComponentSnapshot : NewProjectComponentSnapshot
{
    internal ComponentEditorInfo Content { get; }
    internal ProgramLinkPortSnapshot Port { get; }
    internal string TargetComponentId { get; }
    internal ComponentFileNames FileNames { get; }

    internal TaskComponentSnapshot(Guid uniqueId,
        string instanceName,
        ComponentEditorInfo content,
        ProgramLinkPortSnapshot port,
        string targetComponentId,
        ComponentFileNames fileNames) : base(uniqueId, instanceName)
    {
        Content = content;
        TargetComponentId = targetComponentId;
        FileNames = fileNames;
        Port = port;
    }

    public override TaskComponent CreateComponent() => new(UniqueId, Port.CreatePort(), Content, InstanceName, TargetComponentId, FileNames);
}
