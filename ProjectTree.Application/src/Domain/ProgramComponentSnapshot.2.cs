/*
 * Holds a program component's editor info, file names and target component id alongside the base
 * id and name. It creates a ProgramComponent from them, with no port involved.
 */
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain
{
	internal sealed class ProgramComponentSnapshot : NewProjectComponentSnapshot
	{
		public ComponentEditorInfo EditorInfo { get; }
		internal ComponentFileNames FileNames { get; }
		public string TargetComponentId { get; }

		internal ProgramComponentSnapshot(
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
		/// Arguments follow the component constructor's order, with editor info before name, which
		/// differs from this snapshot's own parameter order.
		/// </summary>
		public override ProgramComponent CreateComponent()
		{
			return new ProgramComponent(
				UniqueId,
				EditorInfo,
				Name,
				TargetComponentId,
				FileNames);
		}
	}
}
