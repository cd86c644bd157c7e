/*
 * Abstract port that holds components of one kind and is identified by a Guid. Subclasses define
 * how components are connected, listed, removed and limited.
 */
using System;
using System.Collections.Generic;
using AgentModel;
using FunctionalProgramming;

namespace ProjectTree.Application.Domain.Project;

public abstract class Port<TComponent, TComponentSnapshot> : Entity<Guid>
    where TComponent : class, IComponent<TComponentSnapshot>
    where TComponentSnapshot : class, IComponentSnapshot<TComponent>
{
    internal abstract void ConnectComponent(TComponent component);

    internal abstract IEnumerable<TComponent> GetConnectedComponents();

    internal abstract void DisconnectComponent(Func<TComponent, bool> predicate);

    /// <summary>
    /// Answers through a Result rather than by connecting, so callers check it separately from
    /// ConnectComponent.
    /// </summary>
    internal abstract Result<Unit> CanAddComponent(int count, string displayName);

    internal abstract MaxCount GetMaxCount();

    internal abstract PortSnapshot<TComponent, TComponentSnapshot> CreateSnapshot();

    protected Port(Guid uniqueId)
    {
        UniqueId = uniqueId;
    }

    protected Port(PortSnapshot<TComponent, TComponentSnapshot> s)
    {
        UniqueId = s.UniqueId;
    }

    public override Guid UniqueId { get; }
}
