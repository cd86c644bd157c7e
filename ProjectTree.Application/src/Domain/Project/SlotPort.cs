/*
 * Implements a port that holds at most one component, with a fixed maximum count of one. The slot
 * starts from the given component and may start empty only when allowEmpty is true. Callers ask
 * CanAddComponent before ConnectComponent, because connecting into an occupied slot throws
 * InvalidOperationException.
 */
using FunctionalProgramming;
using ProjectTree.Application.Domain.Exceptions;
using ProjectTree.Application.Properties;
using System;
using System.Collections.Generic;

namespace ProjectTree.Application.Domain.Project;

internal sealed class SlotPort<TComponent, TComponentSnapshot> : Port<TComponent, TComponentSnapshot>
    where TComponent : class, IComponent<TComponentSnapshot>
    where TComponentSnapshot : class, IComponentSnapshot<TComponent>
{
    internal string ConnectionsGroup { get; }

    private TComponent? _connectedComponent;
    private readonly bool _allowEmpty;
    private readonly MaxCount _maxCount;

    internal SlotPort(
        Guid uniqueId,
        TComponent? connectedComponent,
        bool allowEmpty,
        string connectionsGroup
    ) : base(uniqueId)
    {
        // The invariant check runs after all fields are set, so an invalid construction throws
        // ArgumentException before the object can be used.
        _connectedComponent = connectedComponent;
        _allowEmpty = allowEmpty;
        _maxCount = new MaxCount(1);
        ConnectionsGroup = connectionsGroup;

        EnforceAllowEmptyInvariant(allowEmpty, connectedComponent);
    }

    /// <summary>
    /// Clears the slot only when it is occupied and the predicate accepts the component. A
    /// non-matching predicate does nothing here, whereas VarPort throws.
    /// </summary>
    internal override void DisconnectComponent(Func<TComponent, bool> predicate)
    {
        if (_connectedComponent is not null && predicate(_connectedComponent))
        {
            _connectedComponent = null;
        }
    }

    /// <summary>
    /// The answer depends on occupancy and on whether count exceeds one. The message reports the
    /// limit of one, the supplied display name and how many are connected.
    /// </summary>
    internal override Result<Unit> CanAddComponent(int count, string displayName)
    {
        if (_connectedComponent is not null || count > 1)
        {
            return new CanNotAddComponentException($"{string.Format(Resources.CannotAddComponentDueLimit, displayName, _maxCount.Count.Unwrap(), GetConnectedComponents().Count())}");
        }

        return Unit.Default;
    }

    internal override SlotPortSnapshot<TComponent, TComponentSnapshot> CreateSnapshot()
    {
        return new SlotPortSnapshot<TComponent, TComponentSnapshot>(
            UniqueId,
            _connectedComponent?.CreateSnapshot(),
            _allowEmpty,
            ConnectionsGroup
        );
    }

    internal override IEnumerable<TComponent> GetConnectedComponents()
    {
        return _connectedComponent is null ? Array.Empty<TComponent>() : [_connectedComponent];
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
        // Checked only at construction; a later disconnect can leave the slot empty whatever the
        // flag says.
        if (!allowEmpty && connectedComponent is null)
        {
            throw new ArgumentException();
        }
    }

    internal override MaxCount GetMaxCount()
    {
        return _maxCount;
    }
}
