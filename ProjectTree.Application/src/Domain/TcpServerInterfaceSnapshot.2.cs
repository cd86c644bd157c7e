/*
 * Captures a TCP server interface's editor info, file names and target component id with the base
 * id and name, and recreates a TcpServerInterface from them. It has no port.
 */
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain
{
	internal sealed class TcpServerInterfaceSnapshot : NewProjectComponentSnapshot
	{
		public ComponentEditorInfo EditorInfo { get; }
		internal ComponentFileNames FileNames { get; }
		public string TargetComponentId { get; }

		internal TcpServerInterfaceSnapshot(
			Guid uniqueId,
			string name,
			ComponentEditorInfo editorInfo,
			ComponentFileNames fileNames,
			string targetComponentId)
			: base(uniqueId, name)
		{
			EditorInfo = editorInfo;
			FileNames = fileNames;
			TargetComponentId = targetComponentId;
		}

		/// <summary>
		/// Editor info precedes name in the created object's argument list, and target id precedes
		/// file names.
		/// </summary>
		public override TcpServerInterface CreateComponent()
		{
			return new TcpServerInterface(
				UniqueId,
				EditorInfo,
				Name,
				TargetComponentId,
				FileNames
			);
		}
	}
}
