/*
 * Stores a serial UART interface node's id, name, editor info, target id and file names, and
 * restores it as a new UartInterface.
 */
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.Project.ModbusMaster.Serial;
using System;

namespace ProjectTree.Application.Domain;

internal class SerialUartInterfaceSnapshot : NewProjectComponentSnapshot
{
    internal ComponentEditorInfo EditorInfo { get; }
    internal string TargetComponentId { get; }
    internal ComponentFileNames FileNames { get; }

    internal SerialUartInterfaceSnapshot(Guid uniqueId, string instanceName, ComponentEditorInfo editorInfo,
        string targetComponentId, ComponentFileNames fileNames) : base(uniqueId, instanceName)
    {
        EditorInfo = editorInfo;
        TargetComponentId = targetComponentId;
        FileNames = fileNames;
    }

    /// <summary>
    /// The component expects EditorInfo before InstanceName, while this snapshot's constructor
    /// takes the name first. The other arguments keep the same order.
    /// </summary>
    public override UartInterface CreateComponent() => new(UniqueId, EditorInfo, InstanceName, TargetComponentId, FileNames);
}
