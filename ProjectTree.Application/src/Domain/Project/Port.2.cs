/*
 * Abstract base for a port: an entity with a Guid identity and a fixed list of component kinds it
 * may accept. Subclasses decide how components are connected, listed, disconnected and
 * snapshotted. The generic constraints pair each component type with its snapshot type in both
 * directions.
 */
using AgentModel;
using FunctionalProgramming;

namespace ProjectTree.Application.Domain.Project;

public abstract class Port<TComponent, TComponentSnapshot> : Entity<Guid> 
    where TComponent : class, IComponent<TComponentSnapshot>
    where TComponentSnapshot : class, IComponentSnapshot<TComponent>
{
    public override Guid UniqueId { get; }
    internal FList<ConnectableComponent> ConnectableComponents { get; }
    
    protected Port(Guid uniqueId, FList<ConnectableComponent> connectableComponents)
    {
        UniqueId = uniqueId;
        ConnectableComponents = connectableComponents;
    }

    /// <summary>
    /// Restores only identity and the connectable list; connected components are left to the
    /// subclass.
    /// </summary>
    protected Port(PortSnapshot<TComponent, TComponentSnapshot> s)
    {
        UniqueId = s.UniqueId;
        ConnectableComponents = s.ConnectableComponents;
    }
    
    internal abstract void ConnectComponent(TComponent component);
    
    internal abstract IEnumerable<TComponent> GetConnectedComponents();
    
    internal abstract void DisconnectComponent(Func<TComponent, bool> predicate);
    
    internal abstract PortSnapshot<TComponent, TComponentSnapshot> CreateSnapshot();
}
