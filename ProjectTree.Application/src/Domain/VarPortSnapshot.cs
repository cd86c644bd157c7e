/*
 * Snapshot of a port that links a component to a list of connected component snapshots. It also
 * stores a connections group, a flag for whether the port may be empty, and a maximum count.
 * CreatePort rebuilds a live VarPort by recreating every connected component from its snapshot and
 * passing the stored limit to WithLimit.
 */
using System;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain
{
    public sealed class VarPortSnapshot<TComponent, TComponentSnapshot> : PortSnapshot<TComponent, TComponentSnapshot>
        where TComponent : class, IComponent<TComponentSnapshot>
        where TComponentSnapshot : class, IComponentSnapshot<TComponent>
    {
        internal string ConnectionsGroup { get; }
        internal bool AllowEmpty { get; }
        internal MaxCount MaxCount { get; }
        /// <summary>
        /// The children are kept as snapshots, so rebuilding the port also rebuilds the whole
        /// connected subtree below it.
        /// </summary>
        internal FList<TComponentSnapshot> ConnectedComponents { get; }

        internal VarPortSnapshot(
            Guid uniqueId,
            string connectionsGroup,
            bool allowEmpty,
            MaxCount maxCount,
            FList<TComponentSnapshot> newConnectedComponents)
                : base(
                    uniqueId: uniqueId)
        {
            ConnectionsGroup = connectionsGroup;
            AllowEmpty = allowEmpty;
            MaxCount = maxCount;
            ConnectedComponents = newConnectedComponents;
        }

        internal override VarPort<TComponent, TComponentSnapshot> CreatePort()
        {
            return VarPort<TComponent, TComponentSnapshot>.WithLimit(
                uniqueId: UniqueId,
                connectionsGroup: ConnectionsGroup,
                allowEmpty: AllowEmpty,
                connectedComponents: ConnectedComponents.Choose(item => Prelude.Some(item.CreateComponent())),
                maxCount: MaxCount);
        }
    }
}
