/*
 * Captures a Modbus TCP master's state and rebuilds a MasterComponent from it. The state is its
 * identity, editor content, file names, target component id, a port snapshot and its connectable
 * components. CreateComponent passes every value as stored except the port, which is first
 * recreated from its own snapshot.
 */
using System;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.Project.ModbusMaster.Tcp;

namespace ProjectTree.Application.Domain
{
    internal sealed class TcpMasterComponentSnapshot : NewProjectComponentSnapshot
    {
        internal ComponentEditorInfo Content { get; }
        internal FList<ConnectableComponent> ConnectableComponents { get; }
        internal ComponentFileNames FileNames { get; }
        internal string TargetComponentId { get; }
        internal ProjectComponentPortSnapshot Port { get; }

        internal TcpMasterComponentSnapshot(
            Guid uniqueId,
            string instanceName,
            ComponentEditorInfo content,
            ComponentFileNames fileNames,
            string targetComponentId,
            ProjectComponentPortSnapshot port,
            FList<ConnectableComponent> connectableComponents)
                : base(
                    uniqueId: uniqueId,
                    instanceName: instanceName)
        {
            Content = content;
            FileNames = fileNames;
            TargetComponentId = targetComponentId;
            Port = port;
            ConnectableComponents = connectableComponents;
        }

        public override MasterComponent CreateComponent()
        {
            // The arguments are positional, so their order must match the MasterComponent
            // constructor: id, content, name, target id, file names, rebuilt port and connectable
            // list.
            return new MasterComponent(UniqueId, Content, InstanceName, TargetComponentId, FileNames, Port.CreatePort(), ConnectableComponents);
        }
    }
}
