/*
 * Stores a serial Modbus master node, which keeps a list of port snapshots where the slave keeps a
 * single one, along with its editor content, file names, target id and connectable components.
 * Restoring turns each port snapshot back into a live port.
 */
using FunctionalProgramming;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.Project.ModbusMaster.Serial;
using System;

namespace ProjectTree.Application.Domain;

internal class SerialMasterComponentSnapshot : NewProjectComponentSnapshot
{
    internal ComponentEditorInfo Content { get; }
    internal FList<ConnectableComponent> ConnectableComponents { get; }
    internal ComponentFileNames FileNames { get; }
    internal string TargetComponentId { get; }
    internal FList<ProjectComponentPortSnapshot> Ports { get; }

    internal SerialMasterComponentSnapshot(Guid uniqueId, string instanceName, ComponentEditorInfo content,
        ComponentFileNames fileNames, string targetComponentId,
        FList<ProjectComponentPortSnapshot> ports, FList<ConnectableComponent> connectableComponents) : base(uniqueId, instanceName)
    {
        Content = content;
        FileNames = fileNames;
        TargetComponentId = targetComponentId;
        Ports = ports;
        ConnectableComponents = connectableComponents;
    }

    /// <summary>
    /// Select is lazy, so the ports are created only when MasterComponent enumerates the sequence.
    /// Each further enumeration calls CreatePort again and produces new port objects.
    /// </summary>
    public override MasterComponent CreateComponent() => new(UniqueId, Content, InstanceName, TargetComponentId, FileNames
        , Ports.Select(p => p.CreatePort()), ConnectableComponents);
}
