/*
 * Stores a TCP server interface's identity, editor info, file names and target component id. It
 * rebuilds a TcpServerInterface by handing those values back unchanged, with no port to recreate.
 */
using System;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.Project.ModbusSlave;

namespace ProjectTree.Application.Domain
{
    internal sealed class TcpServerInterfaceSnapshot : NewProjectComponentSnapshot
    {
        public ComponentEditorInfo EditorInfo { get; }
        internal ComponentFileNames FileNames { get; }
        public string TargetComponentId { get; }

        internal TcpServerInterfaceSnapshot(
            Guid uniqueId,
            string instanceName,
            ComponentEditorInfo editorInfo,
            ComponentFileNames fileNames,
            string targetComponentId)
                : base(
                    uniqueId: uniqueId,
                    instanceName: instanceName)
        {
            EditorInfo = editorInfo;
            FileNames = fileNames;
            TargetComponentId = targetComponentId;
        }

        /// <summary>
        /// The positional arguments follow the constructor's order: id, editor info, instance name,
        /// target id and file names.
        /// </summary>
        public override TcpServerInterface CreateComponent()
        {
            return new TcpServerInterface(UniqueId, EditorInfo, InstanceName, TargetComponentId, FileNames);
        }
    }
}
