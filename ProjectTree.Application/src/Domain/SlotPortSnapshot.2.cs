/*
 * Snapshot of a port holding at most one connected component. CreatePort rebuilds the port and,
 * when a connected component snapshot is present, recreates that component as well.
 */
using FunctionalProgramming;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain
{
	public sealed class SlotPortSnapshot<TComponent, TComponentSnapshot>
		: PortSnapshot<TComponent, TComponentSnapshot>
		where TComponent : class, IComponent<TComponentSnapshot>
		where TComponentSnapshot : class, IComponentSnapshot<TComponent>
	{
		/// <summary>
		/// May be null, which represents an empty slot.
		/// </summary>
		internal TComponentSnapshot ConnectedComponent { get; }
		internal bool AllowEmpty { get; }

		internal SlotPortSnapshot(
			Guid uniqueId,
			TComponentSnapshot connectedComponent,
			bool allowEmpty,
			FList<ConnectableComponent> connectableComponents)
			: base(uniqueId, connectableComponents)
		{
			ConnectedComponent = connectedComponent;
			AllowEmpty = allowEmpty;
		}

		/// <summary>
		/// The null-conditional call passes null to the port when nothing is connected, instead of
		/// throwing.
		/// </summary>
		internal override SlotPort<TComponent, TComponentSnapshot> CreatePort()
		{
			return new SlotPort<TComponent, TComponentSnapshot>(
				UniqueId,
				ConnectedComponent?.CreateComponent(),
				AllowEmpty,
				ConnectableComponents);
		}
	}
}
