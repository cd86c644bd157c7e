/*
 * Models a Modbus TCP master that owns its slaves through a ProjectComponentPort. The port is the
 * shared state: AddSlave connects into it, RemoveComponentBy disconnects from it, and snapshots,
 * searches and builds read it. CanAddComponent is the only place the connectable catalog, the
 * port's connection group and the one-child limit are checked. Build flattens the master and its
 * slaves into one list, with each slave referencing the master.
 */
using AgentModel;

using FunctionalProgramming;

using ProjectTree.Application.Domain.Events;

namespace ProjectTree.Application.Domain.Project.ModbusMaster.Tcp;

internal sealed class MasterComponent : NewProjectComponent,
    ICompositeProjectComponent,
    ISavableComponent,
    IEditableInstanceName,
    IEditableComponent,
    IBuildableComponent
{
    public ComponentEditorInfo Content { get; }
    public ComponentFileNames FileNames { get; set; }
    private string TargetComponentId { get; }

    private readonly ProjectComponentPort _port;
    /// <summary>
    /// Catalog of attachable components, used by CanAddComponent and copied unchanged into
    /// snapshots.
    /// </summary>
    private readonly FList<ConnectableComponent> _connectableComponents;

    internal MasterComponent(
        Guid uniqueId,
        ComponentEditorInfo content,
        string instanceName,
        string targetComponentId,
        ComponentFileNames fileNames,
        ProjectComponentPort port,
        FList<ConnectableComponent> connectableComponents)
        : base(uniqueId, instanceName)
    {
        Content = content;
        TargetComponentId = targetComponentId;
        FileNames = fileNames;

        _port = port;
        _connectableComponents = connectableComponents;
    }

    internal FList<ConnectableComponent> GetConnectableComponents() => _connectableComponents;

    /// <summary>
    /// Connects with no check of its own.
    /// </summary>
    public void AddSlave(SlaveComponent component) => _port.ConnectComponent(component);

    public override TcpMasterComponentSnapshot CreateSnapshot() => new(
        uniqueId: UniqueId,
        instanceName: InstanceName,
        content: Content,
        fileNames: FileNames,
        targetComponentId: TargetComponentId,
        port: _port.CreateSnapshot(),
        connectableComponents: _connectableComponents);

    public FList<DomainEvent> ChangeInstanceName(string name)
    {
        // An equal name under the current culture returns an empty list and leaves state as is.
        if (string.Equals(InstanceName, name, StringComparison.CurrentCulture))
        {
            return [];
        }

        InstanceName = name;

        return [
            new ComponentInstanceNameChanged(UniqueId, InstanceName)
            ];
    }

    public IEnumerable<DomainEvent> RemoveComponentBy(Guid componentUId)
    {
        // Every connected component with this id is disconnected. CommunicationComponentRemoved is
        // returned even when none matched.
        _port.DisconnectComponent(component => component.UniqueId == componentUId);
        return [
            new CommunicationComponentRemoved(componentUId)
            ];
    }

    /// <summary>
    /// Depth-first pre-order: a matching child comes before its own matches, which are searched
    /// only when it is composite. Example: slaves [S1, S2] where only S2 matches gives [S2].
    /// </summary>
    public IEnumerable<NewProjectComponent> FindComponentsBy(Func<NewProjectComponent, bool> predicate) => _port.GetConnectedComponents()
                .Aggregate(Enumerable.Empty<NewProjectComponent>(), (acc, current) => Prelude.Some(current)
                    .Where(predicate)
                    .Match(
                        some: found => acc.Concat([found]),
                        none: () => acc)
                    .Concat(current is ICompositeProjectComponent c
                        ? c.FindComponentsBy(predicate)
                        : []));

    public IEnumerable<NewProjectComponent> GetComponents() => _port.GetConnectedComponents();
    /// <summary>
    /// Lookup is by target id alone first, so two catalog entries sharing an id make
    /// SingleOrDefault throw even across groups, and none goes to the first ThrowIfNone. The group
    /// is then checked with its own ThrowIfNone, and DisplayName goes to the port check with
    /// a count of 1.
    /// </summary>
    public Result<Unit> CanAddComponent(string targetComponentId) => _connectableComponents
            .SingleOrDefault(component => string.Equals(component.TargetComponentId, targetComponentId, StringComparison.Ordinal))
            .AsOption().ThrowIfNone()
            .Where(connectedComponent => string.Equals(_port.GetConnectionsGroup(), connectedComponent.TargetConnectionGroup, StringComparison.Ordinal))
            .ThrowIfNone()
            .Map(connectedComponent => _port.CanAddComponent(count: 1, connectedComponent.DisplayName))
            .Unwrap();

    /// <summary>
    /// A connector id is required, and parentComponentUId is not used. The master's entry has no
    /// parent and carries the connector. Each slave is built with the master's UniqueId as parent,
    /// and AddRangeFirst merges its entries. Example: two slaves give three entries.
    /// </summary>
    public FList<BuildedProjectComponent> Build(Guid parentComponentUId, Option<string> visualConnectorId)
        => visualConnectorId.ThrowIfNone()
        .Map(connectorId => FList<BuildedProjectComponent>.Empty.AddFirst(new BuildedProjectComponent(
            UniqueId,
            Content.PluginUrn,
            TargetComponentId,
            Prelude.None,
            Prelude.Some(connectorId))))
        .Map(list => list.AddRangeFirst(_port.GetConnectedBuildableComponents()
            .SelectMany(component => component.Build(UniqueId, Prelude.None)).ToFList()))
        .Unwrap();

    public FList<DomainEvent> ChangeFileNames(ComponentFileNames fileNames)
    {
        // The names are set before CreateSnapshot, so ComponentRenamed holds the new names plus
        // the current slave snapshots.
        if (FileNames == fileNames)
        {
            return [];
        }

        FileNames = fileNames;

        return [
            new ComponentRenamed(CreateSnapshot())
            ];
    }
}
