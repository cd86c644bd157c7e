/*
 * Stores a serial slave node with only editor info, target id and file names: no port and no
 * connectable list. It restores through SlaveComponent's five-argument constructor, which is the
 * same type the Modbus slave snapshot restores with a port.
 */
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.Project.ModbusMaster.Serial;
using System;

namespace ProjectTree.Application.Domain;

internal class SerialSlaveComponentSnapshot : NewProjectComponentSnapshot
{
    internal ComponentEditorInfo EditorInfo { get; }
    internal string TargetComponentId { get; }
    internal ComponentFileNames FileNames { get; }

    internal SerialSlaveComponentSnapshot(Guid uniqueId, string instanceName, ComponentEditorInfo editorInfo,
        string targetComponentId, ComponentFileNames fileNames) : base(uniqueId, instanceName)
    {
        EditorInfo = editorInfo;
        TargetComponentId = targetComponentId;
        FileNames = fileNames;
    }

    /// <summary>
    /// The component takes EditorInfo before InstanceName, the reverse of this snapshot's
    /// constructor.
    /// </summary>
    public override SlaveComponent CreateComponent() => new(UniqueId, EditorInfo, InstanceName, TargetComponentId, FileNames);
}
