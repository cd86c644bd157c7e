/*
 * Holds the fixed state of a function component and rebuilds a FunctionComponent from it. The
 * stored id, editor content, name, target component id and file names are passed through
 * unchanged.
 */
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain
{
	internal sealed class FunctionComponentSnapshot : NewProjectComponentSnapshot
	{
		internal ComponentEditorInfo Content { get; }
		internal ComponentFileNames FileNames { get; }
		internal string TargetComponentId { get; }

		internal FunctionComponentSnapshot(
			Guid uniqueId,
			string name,
			ComponentEditorInfo content,
			string targetComponentId,
			ComponentFileNames fileNames)
			: base(uniqueId, name)
		{
			Content = content;
			TargetComponentId = targetComponentId;
			FileNames = fileNames;
		}

		/// <summary>
		/// The component constructor takes content before name, so the argument order here differs
		/// from this snapshot's own constructor.
		/// </summary>
		public override FunctionComponent CreateComponent()
		{
			return new FunctionComponent(
				UniqueId,
				Content,
				Name,
				TargetComponentId,
				FileNames
			);
		}
	}
}
