/*
 * Records a Modbus TCP slave's identity, editor content, file names and target component id, and
 * turns them back into a SlaveComponent with the same values.
 */
using System;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.Project.ModbusMaster.Tcp;

namespace ProjectTree.Application.Domain
{
    internal sealed class TcpSlaveComponentSnapshot : NewProjectComponentSnapshot
    {
        internal ComponentEditorInfo Content { get; }
        internal ComponentFileNames FileNames { get; }
        internal string TargetComponentId { get; }

        internal TcpSlaveComponentSnapshot(Guid uniqueId, string instanceName, ComponentEditorInfo content, ComponentFileNames fileNames, string targetComponentId)
            : base(uniqueId, instanceName)
        {
            Content = content;
            FileNames = fileNames;
            TargetComponentId = targetComponentId;
        }
        /// <summary>
        /// No port or child snapshot is involved, so rebuilding passes the stored fields straight
        /// through in constructor order.
        /// </summary>
        public override SlaveComponent CreateComponent()
        {
            return new SlaveComponent(UniqueId, Content, InstanceName, TargetComponentId, FileNames);
        }
    }
}
