/*
 * Port that holds at most one component in a single nullable field. allowEmpty is enforced only in
 * the constructor, where a null component with allowEmpty false throws ArgumentException. Later
 * disconnects can still clear the slot. Connecting into an occupied slot throws, so replacing a
 * component takes a disconnect first. Snapshots copy the id, the connected component's snapshot or
 * null, the flag and the connectable list.
 */
using System;
using System.Collections.Generic;
using FunctionalProgramming;

namespace ProjectTree.Application.Domain.Project;

internal sealed class SlotPort<TComponent, TComponentSnapshot> : Port<TComponent, TComponentSnapshot>
    where TComponent : class, IComponent<TComponentSnapshot>
    where TComponentSnapshot : class,IComponentSnapshot<TComponent>
{
    private TComponent? _connectedComponent;
    private readonly bool _allowEmpty;

    internal SlotPort(Guid uniqueId, TComponent? connectedComponent, bool allowEmpty, FList<ConnectableComponent> connectableComponents) :
        base(uniqueId, connectableComponents)
    {
        _connectedComponent = connectedComponent;
        _allowEmpty = allowEmpty;
        EnforceAllowEmptyInvariant(allowEmpty, connectedComponent);
    }

    /// <summary>
    /// Does nothing when the slot is empty or the predicate rejects the component, whereas VarPort
    /// throws when nothing matches.
    /// </summary>
    internal override void DisconnectComponent(Func<TComponent, bool> predicate)
    {
        if (_connectedComponent is not null && predicate.Invoke(_connectedComponent))
            _connectedComponent = null;
    }

    internal override SlotPortSnapshot<TComponent, TComponentSnapshot> CreateSnapshot()
    {
        return new SlotPortSnapshot<TComponent, TComponentSnapshot>(UniqueId, _connectedComponent?.CreateSnapshot(), _allowEmpty, ConnectableComponents);
    }

    internal override IEnumerable<TComponent> GetConnectedComponents()
    {
        return _connectedComponent is not null ? 
            new[] { _connectedComponent } : 
            Array.Empty<TComponent>();
    }

    internal override void ConnectComponent(TComponent component)
    {
        if (_connectedComponent is not null)
        {
            throw new InvalidOperationException();
        }

        _connectedComponent = component;
    }

    private static void EnforceAllowEmptyInvariant(bool allowEmpty, TComponent? connectedComponent)
    {
        if (!allowEmpty && connectedComponent is null)
        {
            throw new ArgumentException();
        }
    }
}
