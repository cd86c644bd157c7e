/*
 * Implements a port holding an ordered list of components with an optional maximum. Instances come
 * from WithoutLimit or WithLimit, which both go through the private constructor that copies the
 * given sequence into an FList. Every change reassigns the list field with the result of an FList
 * operation. ConnectComponent appends at the end, so connection order is kept. CanAddComponent
 * returns a Result that callers test before ConnectComponent, which throws when the port is full.
 */
using FunctionalProgramming;
using ProjectTree.Application.Domain.Exceptions;
using ProjectTree.Application.Properties;
using System;
using System.Collections.Generic;

namespace ProjectTree.Application.Domain.Project;

internal sealed class VarPort<TComponent, TComponentSnapshot> : Port<TComponent, TComponentSnapshot>
    where TComponent : class, IComponent<TComponentSnapshot>
    where TComponentSnapshot : class, IComponentSnapshot<TComponent>
{
    internal string ConnectionsGroup { get; }

    /// <summary>
    /// Stored only for snapshots; nothing in this class checks it, so disconnecting the last
    /// component is allowed.
    /// </summary>
    private readonly bool _allowEmpty;
    private FList<TComponent> _connectedComponents;
    private readonly MaxCount _maxCount;

    private VarPort(
        Guid uniqueId,
        string connectionsGroup,
        bool allowEmpty,
        IEnumerable<TComponent> connectedComponents,
        MaxCount maxCount
    ) : base(uniqueId)
    {
        ConnectionsGroup = connectionsGroup;
        _allowEmpty = allowEmpty;
        _maxCount = maxCount;
        _connectedComponents = connectedComponents.ToFList();
    }

    public static VarPort<TComponent, TComponentSnapshot> WithoutLimit(
        Guid uniqueId,
        string connectionsGroup,
        bool allowEmpty,
        IEnumerable<TComponent> connectedComponents
    )
    {
        // A MaxCount with no count means CanAddComponent and ConnectComponent never refuse.
        return new VarPort<TComponent, TComponentSnapshot>(
            uniqueId,
            connectionsGroup,
            allowEmpty,
            connectedComponents,
            new MaxCount(Prelude.None)
        );
    }

    public static VarPort<TComponent, TComponentSnapshot> WithLimit(
        Guid uniqueId,
        string connectionsGroup,
        bool allowEmpty,
        IEnumerable<TComponent> connectedComponents,
        MaxCount maxCount
    )
    {
        return new VarPort<TComponent, TComponentSnapshot>(
            uniqueId,
            connectionsGroup,
            allowEmpty,
            connectedComponents,
            maxCount
        );
    }

    /// <summary>
    /// Removes the first component the predicate accepts; when none matches,
    /// InvalidOperationException is thrown.
    /// </summary>
    internal override void DisconnectComponent(Func<TComponent, bool> predicate)
    {
        _connectedComponents = _connectedComponents.FirstOrDefault(predicate)
                                                   .AsOption()
                                                   .Match(
                                                       component => _connectedComponents.Remove(component),
                                                       () =>
                                                       {
                                                           throw new InvalidOperationException();
                                                       }
                                                   );
    }

    /// <summary>
    /// With a limit of 3 and 2 connected, count 1 gives 3 &lt;= 3 and succeeds. Count 2 gives 4 and
    /// returns a failed Result that names the display name and the limit. Without a limit, every
    /// request succeeds.
    /// </summary>
    internal override Result<Unit> CanAddComponent(int count, string displayName)
    {
        return _maxCount.Count.Match<Result<Unit>>(
            maxCount => _connectedComponents.Count() + count <= maxCount ? Unit.Default : new CanNotAddComponentException($"{string.Format(Resources.CannotAddComponentDueLimit, displayName, maxCount, _connectedComponents.Count())}"),
            () => Unit.Default
        );
    }

    internal override VarPortSnapshot<TComponent, TComponentSnapshot> CreateSnapshot()
    {
        return new VarPortSnapshot<TComponent, TComponentSnapshot>(
            UniqueId,
            ConnectionsGroup,
            _allowEmpty,
            _maxCount,
            _connectedComponents.Choose(c => Prelude.Some(c.CreateSnapshot()))
        );
    }

    /// <summary>
    /// Applies the same test as CanAddComponent with a count of one, but a full port throws with a
    /// resource message instead of returning a Result.
    /// </summary>
    internal override void ConnectComponent(TComponent component)
    {
        _connectedComponents = _maxCount.Count.Match(
            max => Prelude.Some(Unit.Default)
                          .Where(_ => _connectedComponents.Count() + 1 <= max)
                          .Match(
                              _ => _connectedComponents.AddLast(component),
                              () => throw new InvalidOperationException(Resources.VarPortCannotConnectMoreComponents)
                          ),
            () => _connectedComponents.AddLast(component)
        );
    }

    internal override IEnumerable<TComponent> GetConnectedComponents()
    {
        return _connectedComponents;
    }

    internal override MaxCount GetMaxCount()
    {
        return _maxCount;
    }
}
