/*
 * Keeps a serial interface's identity, editor info, file names and target component id. It
 * recreates a UartInterface from them, with no port or child components to rebuild.
 */
using System;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.Project.ModbusSlave;

namespace ProjectTree.Application.Domain
{
    internal sealed class UartInterfaceSnapshot : NewProjectComponentSnapshot
    {
        public ComponentEditorInfo EditorInfo { get; }
        internal ComponentFileNames FileNames { get; }
        public string TargetComponentId { get; }

        internal UartInterfaceSnapshot(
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
        /// The return type is narrowed to UartInterface, and the positional arguments (id, editor
        /// info, name, target id, file names) must match the constructor's order.
        /// </summary>
        public override UartInterface CreateComponent()
        {
            return new UartInterface(UniqueId, EditorInfo, InstanceName, TargetComponentId, FileNames);
        }
    }
}
