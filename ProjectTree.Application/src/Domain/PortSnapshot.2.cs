/*
 * Base for port snapshots, generic over a component type and its matching snapshot type. It keeps
 * the port id and the connectable components, and subclasses implement CreatePort to rebuild the
 * port.
 */
using FunctionalProgramming;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain
{
	public abstract class PortSnapshot<TComponent, TComponentSnapshot>
		where TComponent : class, IComponent<TComponentSnapshot>
		where TComponentSnapshot : class, IComponentSnapshot<TComponent>
	{
		public Guid UniqueId { get; }
		public FList<ConnectableComponent> ConnectableComponents { get; }

		protected PortSnapshot(Guid uniqueId, FList<ConnectableComponent> connectableComponents)
		{
			UniqueId = uniqueId;
			ConnectableComponents = connectableComponents;
		}

		internal abstract Port<TComponent, TComponentSnapshot> CreatePort();
	}
}
