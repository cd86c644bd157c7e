/*
 * Models a serial Modbus master as a project component that owns ports, each port holding the
 * components connected to it. Adding, finding and removing children all go through _ports:
 * AddComponent and CanAddComponent pick a port by connection group, while RemoveComponentBy,
 * GetComponents and FindComponentsBy walk the ports' connected components. Build returns the
 * master's own entry plus the entries of every buildable child, and it passes the master's
 * UniqueId to those children as their parent. The rename methods change InstanceName or FileNames
 * in place and return the domain events to publish, which is empty when nothing changed.
 */
using AgentModel;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Events;

namespace ProjectTree.Application.Domain.Project.ModbusMaster.Serial;

internal sealed class MasterComponent : NewProjectComponent,
    IBuildableComponent,
    ISavableComponent,
    IEditableInstanceName,
    IEditableComponent,
    ICompositeProjectComponent
{
    public ComponentEditorInfo Content { get; }

    public ComponentFileNames FileNames { get; set; }

    private string TargetComponentId { get; }

    /// <summary>
    /// This is the only place connected children are kept, so every child lookup below searches it.
    /// </summary>
    private readonly FList<ProjectComponentPort> _ports;
    /// <summary>
    /// Lists the kinds of component this master accepts, each naming the connection group of the
    /// port it goes into; CanAddComponent searches it by TargetComponentId.
    /// </summary>
    private readonly FList<ConnectableComponent> _connectableComponents;

    internal MasterComponent(
        Guid uniqueId,
        ComponentEditorInfo content,
        string instanceName,
        string targetComponentId,
        ComponentFileNames fileNames,
        FList<ProjectComponentPort> ports,
        FList<ConnectableComponent> connectableComponents)
        : base(uniqueId, instanceName)
    {
        Content = content;
        TargetComponentId = targetComponentId;
        FileNames = fileNames;

        _ports = ports;
        _connectableComponents = connectableComponents;
    }

    internal FList<ConnectableComponent> GetConnectableComponents()
    {
        return _connectableComponents;
    }

    /// <summary>
    /// Picks the port whose connection group appears in connectionGroups. If no port matches, the
    /// call fails via ThrowIfNone, and if two ports match, SingleOrDefault throws, so the groups
    /// must select exactly one port.
    /// </summary>
    public void AddComponent(NewProjectComponent component, FList<string> connectionGroups)
    {
        _ports
            .SingleOrDefault(port => connectionGroups.Contains(port.GetConnectionsGroup(), StringComparer.Ordinal))
            .AsOption()
            .ThrowIfNone<InvalidOperationException>()
            .Tap(port => port.ConnectComponent(component))
            .Ignore();
    }

    public override SerialMasterComponentSnapshot CreateSnapshot()
    {
        return new SerialMasterComponentSnapshot(
            UniqueId,
            InstanceName,
            Content,
            FileNames,
            TargetComponentId,
            _ports.Select(p => p.CreateSnapshot()),
            _connectableComponents);
    }

    /// <summary>
    /// The master itself needs a visual connector id and fails through ThrowIfNone without one, and
    /// its own entry has no parent. Each buildable child reached through the ports is then built
    /// with this master's UniqueId as parent and no connector, and those entries are added to the
    /// list.
    /// </summary>
    public FList<BuildedProjectComponent> Build(Guid parentComponentUId, Option<string> visualConnectorId)
    {
        return visualConnectorId
            .ThrowIfNone<InvalidOperationException>()
            .Map(connectorId =>
                FList<BuildedProjectComponent>.Empty.AddFirst(
                    new BuildedProjectComponent(
                        UniqueId,
                        Content.PluginUrn,
                        TargetComponentId,
                        Prelude.None,
                        connectorId)))
            .Map(list =>
                list.AddRangeFirst(
                    _ports
                        .SelectMany(p => p.GetConnectedBuildableComponents())
                        .SelectMany(component => component.Build(UniqueId, Prelude.None))
                        .ToFList()))
            .Unwrap();
    }

    public FList<DomainEvent> ChangeInstanceName(string name)
    {
        // The comparison uses the current culture. An equal name changes nothing and yields no
        // events.
        if (string.Equals(InstanceName, name, StringComparison.CurrentCulture))
        {
            return FList.CreateRange<DomainEvent>();
        }

        InstanceName = name;
        return FList.CreateRange<DomainEvent>(new ComponentInstanceNameChanged(UniqueId, InstanceName));
    }

    /// <summary>
    /// Only components directly on a port are searched, not those nested inside composites. A UId
    /// that is not found fails via ThrowIfNone, and a UId held by two ports makes SingleOrDefault
    /// throw. On success, exactly one CommunicationComponentRemoved event is returned.
    /// </summary>
    public IEnumerable<DomainEvent> RemoveComponentBy(Guid componentUId)
    {
        return _ports
            .SingleOrDefault(p => p.GetConnectedComponents().Any(c => c.UniqueId == componentUId))
            .AsOption()
            .ThrowIfNone<InvalidOperationException>()
            .Tap(port => port.DisconnectComponent(component => component.UniqueId == componentUId))
            .Map(_ =>
                FList.CreateRange<DomainEvent>(new CommunicationComponentRemoved(componentUId)))
            .Unwrap();
    }

    /// <summary>
    /// The search is depth-first and pre-order: each connected component is added if it matches,
    /// and then the matches inside it are added if it is composite. For example, ports holding A (a
    /// composite with child B) and C, with a predicate true for all, yield A, B, C.
    /// </summary>
    public IEnumerable<NewProjectComponent> FindComponentsBy(Func<NewProjectComponent, bool> predicate)
    {
        return _ports
            .SelectMany(port => port.GetConnectedComponents())
            .Aggregate(Enumerable.Empty<NewProjectComponent>(), (acc, current) =>
            {
                var outerMatch = Prelude
                    .Some(current)
                    .Where(predicate)
                    .Match(
                        found => acc.Concat(new[] { found }),
                        () => acc);

                var inner = current is ICompositeProjectComponent composite
                    ? composite.FindComponentsBy(predicate)
                    : [];

                return outerMatch.Concat(inner);
            });
    }

    public IEnumerable<NewProjectComponent> GetComponents()
    {
        return _ports.SelectMany(port => port.GetConnectedComponents());
    }

    /// <summary>
    /// Two lookups run, both by ordinal string match: first the connectable kind whose
    /// TargetComponentId equals the argument, then the port whose group equals that kind's
    /// TargetConnectionGroup. A missing kind or port fails via ThrowIfNone rather than as a failed
    /// Result. Only the port's own CanAddComponent check, given 1 and the display name, produces
    /// the Result.
    /// </summary>
    public Result<Unit> CanAddComponent(string targetComponentId)
        => _connectableComponents
            .SingleOrDefault(component => string.Equals(
                component.TargetComponentId,
                targetComponentId,
                StringComparison.Ordinal))
            .AsOption()
            .ThrowIfNone<InvalidOperationException>()
            .Bind(connectableComponent => _ports
                .SingleOrDefault(port => string.Equals(
                    port.GetConnectionsGroup(),
                    connectableComponent.TargetConnectionGroup,
                    StringComparison.Ordinal))
                .AsOption()
                .ThrowIfNone<InvalidOperationException>()
                .Map(port => port.CanAddComponent(1, connectableComponent.DisplayName)))
            .Unwrap();

    public FList<DomainEvent> ChangeFileNames(ComponentFileNames fileNames)
    {
        if (FileNames == fileNames)
        {
            return FList.CreateRange<DomainEvent>();
        }

        FileNames = fileNames;

        // The snapshot is taken after the assignment, so the event carries the new file names.
        return FList.CreateRange<DomainEvent>(new ComponentRenamed(CreateSnapshot()));
    }
}
