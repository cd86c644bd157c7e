/*
 * Base class of port snapshots, carrying only the port's unique id. Subclasses store the rest and
 * rebuild a live port through CreatePort, which is internal, so only this assembly can restore
 * ports.
 */
using ProjectTree.Application.Domain.Project;
using System;

namespace ProjectTree.Application.Domain;

public abstract class PortSnapshot<TComponent, TComponentSnapshot>
    where TComponent : class, IComponent<TComponentSnapshot>
    where TComponentSnapshot : class, IComponentSnapshot<TComponent>
{
    public Guid UniqueId { get; }
    internal abstract Port<TComponent, TComponentSnapshot> CreatePort();

    protected PortSnapshot(Guid uniqueId)
    {
        UniqueId = uniqueId;
    }
}
