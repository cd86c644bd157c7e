/*
 * Port holding any number of components in an immutable FList that is replaced on every change,
 * with an optional upper limit. Instances come only from two factories: WithoutLimit sets no
 * limit, and WithLimit takes an Option. Connecting appends at the end and throws once the limit
 * would be exceeded; disconnecting throws when nothing matches. The allowEmpty flag and the
 * connections group are only carried into snapshots, and the initial list is not checked against
 * the limit.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using FunctionalProgramming;
using ProjectTree.Application.Properties;

namespace ProjectTree.Application.Domain.Project;
internal sealed class VarPort<TComponent, TComponentSnapshot> : Port<TComponent, TComponentSnapshot>
    where TComponent : class, IComponent<TComponentSnapshot>
    where TComponentSnapshot : class, IComponentSnapshot<TComponent>
{
    private readonly string _connectionsGroup;
    private readonly bool _allowEmpty;
    private FList<TComponent> _connectedComponents;
    private readonly Option<int> _maxCount;

    private VarPort(Guid uniqueId, string connectionsGroup, bool allowEmpty,
        FList<ConnectableComponent> connectableComponents, IEnumerable<TComponent> connectedComponents, Option<int> maxCount) :
        base(uniqueId, connectableComponents)
    {
        _connectionsGroup = connectionsGroup;
        _allowEmpty = allowEmpty;
        _maxCount = maxCount;
        _connectedComponents = connectedComponents.ToFList();
    }

    public static VarPort<TComponent, TComponentSnapshot> WithoutLimit(Guid uniqueId, string connectionsGroup, bool allowEmpty,
        FList<ConnectableComponent> connectAbleComponents, IEnumerable<TComponent> connectedComponents)
    {
        return new VarPort<TComponent, TComponentSnapshot>(uniqueId, connectionsGroup, allowEmpty, connectAbleComponents, connectedComponents, Prelude.None);
    }
    public static VarPort<TComponent, TComponentSnapshot> WithLimit(Guid uniqueId, string connectionsGroup, bool allowEmpty,
        FList<ConnectableComponent> connectAbleComponents, IEnumerable<TComponent> connectedComponents, Option<int> maxCount)
    {
        return new VarPort<TComponent, TComponentSnapshot>(uniqueId, connectionsGroup, allowEmpty, connectAbleComponents, connectedComponents, maxCount);
    }

    /// <summary>
    /// FirstOrDefault picks the first match to remove. When nothing matches,
    /// InvalidOperationException is thrown, whereas SlotPort ignores a miss.
    /// </summary>
    internal override void DisconnectComponent(Func<TComponent, bool> predicate)
    {
        _connectedComponents = _connectedComponents.FirstOrDefault(predicate).AsOption()
            .Match(component=> _connectedComponents.Remove(component),
                ()=> throw new InvalidOperationException());
    }

    internal override VarPortSnapshot<TComponent, TComponentSnapshot> CreateSnapshot()
    {
        // Choose with Some on every item maps each component to its snapshot without dropping any.
        return new VarPortSnapshot<TComponent, TComponentSnapshot>(UniqueId, _connectionsGroup, _allowEmpty,
            ConnectableComponents, _maxCount, _connectedComponents.Choose(c => Prelude.Some(c.CreateSnapshot())));
    }

    internal override IEnumerable<TComponent> GetConnectedComponents() => _connectedComponents;

    internal Option<int> GetMaxCount() => _maxCount;

    internal override void ConnectComponent(TComponent component)
    {
        // With a limit of 3 and 2 connected, 2 + 1 <= 3 holds, so the component is appended. With
        // 3 connected the check fails and InvalidOperationException is thrown with the resource
        // message. With no limit the component is always appended.
        _connectedComponents = _maxCount.Map(max =>
        {
            return Prelude.Some(Unit.Default).Where(_ => _connectedComponents.Count() + 1 <= max)
                .Match(_ => _connectedComponents.AddLast(component),
                    () => throw new InvalidOperationException(Properties.Resources.VarPortCannotConnectMoreComponents));
        }).GetOrElse(() => _connectedComponents.AddLast(component));
    }
}
