/*
 * Records a Pou component's id, name, port snapshot and visual connector id, and rebuilds a
 * PouComponent by recreating its port. It carries no editor info, file names or target id.
 */
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain
{
	internal sealed class PouComponentSnapshot : NewProjectComponentSnapshot
	{
		public ProjectComponentPortSnapshot PouPort { get; }
		public string ConnectableComponentsVisualConnectorId { get; }

		internal PouComponentSnapshot(
			Guid uniqueId,
			string name,
			ProjectComponentPortSnapshot pouPort,
			string connectableComponentsVisualConnectorId)
			: base(uniqueId, name)
		{
			PouPort = pouPort;
			ConnectableComponentsVisualConnectorId = connectableComponentsVisualConnectorId;
		}

		/// <summary>
		/// The port is recreated before the component is built, so a null PouPort fails here rather
		/// than at construction.
		/// </summary>
		public override PouComponent CreateComponent()
		{
			return new PouComponent(
				UniqueId,
				Name,
				PouPort.CreatePort(),
				ConnectableComponentsVisualConnectorId
			);
		}
	}
}
