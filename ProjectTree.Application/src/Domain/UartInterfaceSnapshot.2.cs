/*
 * Captures a UART interface's editor info, file names and target component id with the base id and
 * name, and recreates a UartInterface from them. It has no port.
 */
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain
{
	internal sealed class UartInterfaceSnapshot : NewProjectComponentSnapshot
	{
		public ComponentEditorInfo EditorInfo { get; }
		internal ComponentFileNames FileNames { get; }
		public string TargetComponentId { get; }

		internal UartInterfaceSnapshot(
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
		/// Arguments follow the component constructor's order, with editor info before name, unlike
		/// this snapshot's constructor.
		/// </summary>
		public override UartInterface CreateComponent()
		{
			return new UartInterface(
				UniqueId,
				EditorInfo,
				Name,
				TargetComponentId,
				FileNames
			);
		}
	}
}
