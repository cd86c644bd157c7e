/*
 * Holds a task manager component's content, file names, task port snapshot and visual connector
 * id. It rebuilds a TaskManagerComponent from the id, the recreated task port, the name and the
 * connector id.
 */
using FunctionalProgramming;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain
{
	internal sealed class TaskManagerComponentSnapshot : NewProjectComponentSnapshot
	{
		public ComponentEditorInfo Content { get; }
		public ComponentFileNames FileNames { get; }
		public ProjectComponentPortSnapshot TaskPort { get; }
		public string ConnectableComponentsVisualConnectorId { get; }

		/// <summary>
		/// Unlike the other snapshots, this constructor takes content before name.
		/// </summary>
		public TaskManagerComponentSnapshot(
			Guid uniqueId,
			ComponentEditorInfo content,
			string name,
			ProjectComponentPortSnapshot taskPort,
			ComponentFileNames fileNames,
			string connectableComponentsVisualConnectorId)
			: base(
				  uniqueId,
				  name)
		{
			Content = content;
			FileNames = fileNames;
			TaskPort = taskPort;
			ConnectableComponentsVisualConnectorId = connectableComponentsVisualConnectorId;
		}

		/// <summary>
		/// Content and FileNames stay on the snapshot. The created component receives only the id,
		/// the recreated port, the name and the connector id.
		/// </summary>
		public override TaskManagerComponent CreateComponent()
		{
			return new TaskManagerComponent(
				UniqueId,
				TaskPort.CreatePort(),
				Name,
				ConnectableComponentsVisualConnectorId
			);
		}
	}
}
