/*
 * Stores a Modbus slave node's editor info, file names, target id, port snapshot and the
 * components that may connect to it. Restoring rebuilds the port from its snapshot and passes the
 * other values on as they are held.
 */
using FunctionalProgramming;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.Project.ModbusSlave;
using System;

namespace ProjectTree.Application.Domain;

internal sealed class ModbusSlaveComponentSnapshot : NewProjectComponentSnapshot
{
    public ComponentEditorInfo EditorInfo { get; }
    internal FList<ConnectableComponent> ConnectableComponents { get; }
    internal ComponentFileNames FileNames { get; }
    public string TargetComponentId { get; }
    public ProjectComponentPortSnapshot Port { get; }

    internal ModbusSlaveComponentSnapshot(Guid uniqueId, string instanceName, ComponentEditorInfo editorInfo,
        ComponentFileNames fileNames, string targetComponentId,
        ProjectComponentPortSnapshot port, FList<ConnectableComponent> connectableComponents) : base(uniqueId, instanceName)
    {
        EditorInfo = editorInfo;
        FileNames = fileNames;
        TargetComponentId = targetComponentId;
        Port = port;
        ConnectableComponents = connectableComponents;
    }

    /// <summary>
    /// This is the seven-argument SlaveComponent constructor. The serial slave snapshot restores
    /// the same type without a port or a connectable list.
    /// </summary>
    public override SlaveComponent CreateComponent() => new(UniqueId, EditorInfo, InstanceName, TargetComponentId, FileNames, Port.CreatePort(), ConnectableComponents);
}
