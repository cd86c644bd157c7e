/*
 * Snapshot of a port that can hold several connected components, together with a connections
 * group, an empty flag and an optional maximum count. CreatePort recreates each connected
 * component snapshot and builds the port through VarPort.WithLimit.
 */
using FunctionalProgramming;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain
{
	public sealed class VarPortSnapshot<TComponent, TComponentSnapshot>
		: PortSnapshot<TComponent, TComponentSnapshot>
		where TComponent : class, IComponent<TComponentSnapshot>
		where TComponentSnapshot : class, IComponentSnapshot<TComponent>
	{
		internal string ConnectionsGroup { get; }
		internal bool AllowEmpty { get; }
		/// <summary>
		/// Passed unchanged to WithLimit when the port is recreated.
		/// </summary>
		internal Option<int> MaxCount { get; }
		internal FList<TComponentSnapshot> ConnectedComponents { get; }

		internal VarPortSnapshot(
			Guid uniqueId,
			string connectionsGroup,
			bool allowEmpty,
			FList<ConnectableComponent> connectableComponents,
			Option<int> maxCount,
			
			FList<TComponentSnapshot> newConnectedComponents
		)
			: base(
				   uniqueId,
				   connectableComponents)
		{
			ConnectionsGroup = connectionsGroup;
			AllowEmpty = allowEmpty;
			MaxCount = maxCount;

			ConnectedComponents = newConnectedComponents;
		}

		internal override VarPort<TComponent, TComponentSnapshot> CreatePort()
		{
			// The selector always returns Some, so Choose keeps every item, mapping each snapshot
			// to a newly created component in list order before the limit is applied.
			return VarPort<TComponent, TComponentSnapshot>.WithLimit(
				UniqueId,
				ConnectionsGroup,
				AllowEmpty,
				ConnectableComponents,
				ConnectedComponents.Choose(item => Prelude.Some(item.CreateComponent())),
				MaxCount);
		}
	}
}
