/*
 * Models a Modbus slave that owns a communication interface (UART or TCP server) held in a
 * ProjectComponentPort. The port is the shared state: AddUartInterface and AddTcpServer connect
 * into it, RemoveComponentBy disconnects from it, and snapshots, searches and builds read it. The
 * connectable catalog and the one-child limit are applied only in CanAddComponent, never in the
 * Add methods.
 */
using AgentModel;

using FunctionalProgramming;

using ProjectTree.Application.Domain.Events;

namespace ProjectTree.Application.Domain.Project.ModbusSlave;

internal sealed class SlaveComponent : NewProjectComponent,
    ICompositeProjectComponent,
    IEditableInstanceName,
    ISavableComponent,
    IEditableComponent,
    IComponent<ModbusSlaveComponentSnapshot>,
    IBuildableComponent
{
    public ComponentEditorInfo Content { get; }
    public ComponentFileNames FileNames { get; set; }
    private string TargetComponentId { get; }

    private readonly ProjectComponentPort _port;
    /// <summary>
    /// Catalog of attachable components: CanAddComponent matches it by target id and connection
    /// group, and snapshots copy it unchanged.
    /// </summary>
    private readonly FList<ConnectableComponent> _connectableComponents;

    internal SlaveComponent(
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
    /// These connect directly with no check of their own.
    /// </summary>
    public void AddUartInterface(UartInterface uart) => _port.ConnectComponent(uart);
    public void AddTcpServer(TcpServerInterface tcp) => _port.ConnectComponent(tcp);

    public override ModbusSlaveComponentSnapshot CreateSnapshot() => new(
        uniqueId: UniqueId,
        instanceName: InstanceName,
        editorInfo: Content,
        fileNames: FileNames,
        targetComponentId: TargetComponentId,
        port: _port.CreateSnapshot(),
        connectableComponents: _connectableComponents);

    public FList<DomainEvent> ChangeInstanceName(string name)
    {
        // An equal name under the current culture changes nothing and returns an empty list.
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
        // Every connected component with this id is disconnected, and the removal event is
        // returned even when none matched.
        _port.DisconnectComponent(component => component.UniqueId == componentUId);
        return [
            new CommunicationInterfaceRemoved(componentUId)
            ];
    }

    /// <summary>
    /// Depth-first pre-order search: each connected component is added if it matches, then a
    /// composite's own matches follow it. Example: connected [A, C], where A is composite with
    /// child B; if the predicate is true for all, the result is A, B, C, and if only B matches, it
    /// is B.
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
    /// Exactly one catalog entry must match both the target id and the port's group: two matches
    /// make SingleOrDefault throw, and none gives null to AsOption and ThrowIfNone. The match's
    /// DisplayName then goes to the port check with a count of 1.
    /// </summary>
    public Result<Unit> CanAddComponent(string targetComponentId) => _connectableComponents
            .SingleOrDefault(component => string.Equals(component.TargetComponentId, targetComponentId, StringComparison.Ordinal) &&
                string.Equals(component.TargetConnectionGroup, _port.GetConnectionsGroup(), StringComparison.Ordinal))
            .AsOption().ThrowIfNone()
            .Map(connectableComponent => _port.CanAddComponent(count: 1, connectableComponent.DisplayName))
            .Unwrap();

    /// <summary>
    /// A connector id is required, and parentComponentUId is not used. The slave's entry has no
    /// parent and carries the connector. Each connected interface is built with this slave's
    /// UniqueId as parent and no connector, and AddRangeFirst merges those entries in. Example: one
    /// UART connected gives two entries.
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
        // The names are set before CreateSnapshot, so ComponentRenamed carries the new names and
        // the current interface snapshots.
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
