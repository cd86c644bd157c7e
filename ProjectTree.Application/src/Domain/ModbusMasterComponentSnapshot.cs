/*
 * Stores a Modbus master component's id, name, editor content, file names, target component id and
 * port snapshot. It rebuilds a ModbusMasterComponent, recreating the port from that port snapshot.
 */
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain
{
	internal sealed class ModbusMasterComponentSnapshot : NewProjectComponentSnapshot
	{
		internal ComponentEditorInfo Content { get; }
		internal ComponentFileNames FileNames { get; }
		internal string TargetComponentId { get; }
		internal ProjectComponentPortSnapshot Port { get; }

		internal ModbusMasterComponentSnapshot(
			Guid uniqueId,
			string name,
			ComponentEditorInfo content,
			ComponentFileNames fileNames,
			string targetComponentId,
			ProjectComponentPortSnapshot port)
			: base(uniqueId, name)
		{
			Content = content;
			FileNames = fileNames;
			TargetComponentId = targetComponentId;
			Port = port;
		}

		/// <summary>
		/// A fresh port is built through Port.CreatePort() on each call. The constructor does not
		/// check Port, so a null port snapshot fails here rather than at construction.
		/// </summary>
		public override ModbusMasterComponent CreateComponent()
		{
			return new ModbusMasterComponent(
				UniqueId,
				Content,
				Name,
				TargetComponentId,
				FileNames,
				Port.CreatePort()
			);
		}
	}
}
