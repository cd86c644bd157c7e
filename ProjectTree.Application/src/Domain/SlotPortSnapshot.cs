/*
 * Stores a single-connection port: a snapshot of whatever is plugged in, whether the slot may stay
 * empty, and its connections group. Restoring recreates the connected component from its own
 * snapshot.
 */
using ProjectTree.Application.Domain.Project;
using System;

namespace ProjectTree.Application.Domain;

public sealed class SlotPortSnapshot<TComponent, TComponentSnapshot> : PortSnapshot<TComponent, TComponentSnapshot>
    where TComponent : class, IComponent<TComponentSnapshot>
    where TComponentSnapshot : class, IComponentSnapshot<TComponent>
{
    internal TComponentSnapshot ConnectedComponent { get; }
    internal bool AllowEmpty { get; }
    internal string ConnectionsGroup { get; }

    internal SlotPortSnapshot(Guid uniqueId, TComponentSnapshot connectedComponent,
        bool allowEmpty, string connectionsGroup) : base(uniqueId)
    {
        ConnectedComponent = connectedComponent;
        AllowEmpty = allowEmpty;
        ConnectionsGroup = connectionsGroup;
    }

    /// <summary>
    /// An empty slot holds a null snapshot; the ?. then passes null to the port instead of calling
    /// CreateComponent on nothing.
    /// </summary>
    internal override SlotPort<TComponent, TComponentSnapshot> CreatePort() =>
        new(UniqueId, ConnectedComponent?.CreateComponent(), AllowEmpty, ConnectionsGroup);
}
