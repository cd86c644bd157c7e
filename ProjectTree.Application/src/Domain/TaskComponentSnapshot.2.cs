/*
 * Stores a task component's data together with a program link port snapshot. It rebuilds a
 * TaskComponent whose port is recreated from that snapshot.
 */
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain
{
	internal sealed class TaskComponentSnapshot : NewProjectComponentSnapshot
	{
		internal ComponentEditorInfo Content { get; }
		internal ProgramLinkPortSnapshot Port { get; }
		internal string TargetComponentId { get; }
		internal ComponentFileNames FileNames { get; }

		internal TaskComponentSnapshot(
			Guid uniqueId,
			string name,
			ComponentEditorInfo content,
			ProgramLinkPortSnapshot port,
			string targetComponentId,
			ComponentFileNames fileNames)
			: base(
				  uniqueId,
				  name)
		{
			Content = content;
			TargetComponentId = targetComponentId;
			FileNames = fileNames;

			Port = port;
		}

		/// <summary>
		/// The recreated port is the second constructor argument, ahead of content and name. Port
		/// is not checked at construction, so a null snapshot throws here.
		/// </summary>
		public override TaskComponent CreateComponent()
		{
			return new TaskComponent(
				UniqueId,
				Port.CreatePort(),
				Content,
				Name,
				TargetComponentId,
				FileNames
			);
		}
	}
}
