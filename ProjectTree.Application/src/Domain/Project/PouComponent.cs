/*
 * Composite node for program organisation units that connects programs, functions and function
 * blocks through one port and knows which component kinds may be attached. CanAddComponent checks
 * kind and capacity, while the Add methods connect without checking. Searching walks nested
 * composites. Build collects one entry per buildable child, carrying this node's id and the shared
 * visual connector id. Snapshots capture the port state together with the connectable list.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using AgentModel;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Events;

namespace ProjectTree.Application.Domain.Project;

internal sealed class PouComponent : NewProjectComponent, ICompositeProjectComponent
{
    private readonly ProjectComponentPort _port;
    private readonly string _connectableComponentsVisualConnectorId;
    private readonly FList<ConnectableComponent> _connectableComponents;

    internal PouComponent(Guid uniqueId, string instanceName, ProjectComponentPort pouPort, string connectableComponentsVisualConnectorId, FList<ConnectableComponent> connectableComponents)
        : base(uniqueId, instanceName)
    {
        _port = pouPort;
        _connectableComponentsVisualConnectorId = connectableComponentsVisualConnectorId;
        _connectableComponents = connectableComponents;
    }

    internal ImmutableArray<ConnectableComponent> GetConnectableComponents() => _connectableComponents.ToArray().ToImmutableArray();

    public void AddProgram(ProgramComponent component)
    {
        _port.ConnectComponent(component);
    }

    public void AddFunction(FunctionComponent component)
    {
        _port.ConnectComponent(component);
    }

    public void AddFunctionBlock(FunctionBlockComponent component)
    {
        _port.ConnectComponent(component);
    }

    /// <summary>
    /// Matching ignores case, so Main and MAIN both match. Several programs can match, so the
    /// result is a list.
    /// </summary>
    internal FList<Guid> GetProgramComponentUIdByInstanceName(string instanceName)
    {
        return _port.GetConnectedComponents()
            .OfType<ProgramComponent>()
            .Where(program => string.Equals(program.InstanceName, instanceName, StringComparison.OrdinalIgnoreCase))
            .Select(program => program.UniqueId)
            .ToFList();
    }

    public override PouComponentSnapshot CreateSnapshot() => new PouComponentSnapshot(UniqueId, InstanceName, _port.CreateSnapshot(), _connectableComponentsVisualConnectorId, _connectableComponents);

    public IEnumerable<DomainEvent> RemoveComponentBy(Guid componentUId)
    {
        // The removal event is returned even when no connected component had that id.
        _port.DisconnectComponent(component => component.UniqueId == componentUId);

        return [new PouComponentRemoved(componentUId)];
    }

    public IEnumerable<NewProjectComponent> FindComponentsBy(Func<NewProjectComponent, bool> predicate)
    {
        // Pre-order walk: each connected component that matches is appended before the results
        // from its own nested components, so a match inside a composite follows its parent.
        return _port.GetConnectedComponents().Aggregate<NewProjectComponent, IEnumerable<NewProjectComponent>>(
            Enumerable.Empty<NewProjectComponent>(),
            (acc, current) =>
                 Prelude.Some(current)
                     .Where(predicate)
                     .Match(
                         found => acc.Concat([found]),
                         () => acc
                     )
                     .Concat(current is ICompositeProjectComponent composite
                         ? composite.FindComponentsBy(predicate)
                         : Array.Empty<NewProjectComponent>()
                     ));
    }

    public IEnumerable<NewProjectComponent> GetComponents()
    {
        return _port.GetConnectedComponents();
    }

    public Result<Unit> CanAddComponent(string targetComponentId)
    {
        // SingleOrDefault throws when two entries share the target id. No entry, or one whose
        // connection group differs from the port's, throws InvalidOperationException. Otherwise
        // the port decides whether one more component fits, using the entry's display name.
        return _connectableComponents
            .SingleOrDefault(component => string.Equals(component.TargetComponentId, targetComponentId, StringComparison.Ordinal))
            .AsOption().ThrowIfNone<InvalidOperationException>()
            .Where(connectableComponent => string.Equals(connectableComponent.TargetConnectionGroup, _port.GetConnectionsGroup(), StringComparison.Ordinal))
            .ThrowIfNone<InvalidOperationException>()
            .Map(connectableComponent => _port.CanAddComponent(count: 1, connectableComponent.DisplayName))
            .Unwrap();
    }

    internal FList<BuildedProjectComponent> Build()
    {
        // Each buildable child gets this node's id as parent and the shared connector id, so every
        // child receives the same connector.
        return _port
            .GetConnectedBuildableComponents().SelectMany(
                component => component.Build(UniqueId, _connectableComponentsVisualConnectorId)
            ).ToFList();
    }
}
