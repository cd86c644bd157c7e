/*
 * Manages a communications node whose port holds top-level Modbus masters and slaves, and attaches
 * children to them by finding the parent among the port's components by unique id. A missing
 * parent or a duplicated id ends in InvalidOperationException. Most mutators return domain events
 * describing the change. Adding or removing a slave UART also reports when several UART interfaces
 * share one target component. Lookups descend recursively through composite components, and Build
 * flattens what the buildable port components produce.
 */
using AgentModel;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Project.ModbusSlave;
using ProjectTree.Application.Domain.Events;
using static FunctionalProgramming.Prelude;
using MasterComponent = ProjectTree.Application.Domain.Project.ModbusMaster.Tcp.MasterComponent;
using SerialMaster = ProjectTree.Application.Domain.Project.ModbusMaster.Serial;
using SerialMasterEvents = ProjectTree.Application.Domain.Events.ModbusMaster.Serial;
using ModbusSlaveEvents = ProjectTree.Application.Domain.Events.ModbusSlave;

namespace ProjectTree.Application.Domain.Project;

internal sealed class CommunicationsComponent : NewProjectComponent, ICompositeProjectComponent, IComponent<CommunicationsComponentSnapshot>
{
    private readonly ProjectComponentPort _port;
    /// <summary>
    /// Catalog of component kinds that may be attached, matched by exact TargetComponentId in
    /// CanAddComponent and carried unchanged into the snapshot.
    /// </summary>
    private readonly FList<ConnectableComponent> _connectableComponents;
    /// <summary>
    /// Passed to every component's Build and stored in the snapshot.
    /// </summary>
    private readonly string _connectableComponentsVisualConnectorId;

    public CommunicationsComponent(Guid uniqueId, string instanceName, ProjectComponentPort port, string connectableComponentsVisualConnectorId, FList<ConnectableComponent> connectableComponents) : base(uniqueId, instanceName)
    {
        _port = port;
        _connectableComponentsVisualConnectorId = connectableComponentsVisualConnectorId;
        _connectableComponents = connectableComponents;
    }

    internal FList<ConnectableComponent> GetConnectableComponents() => _connectableComponents;

    internal void AddTcpMaster(MasterComponent component) => _port.ConnectComponent(component);

    internal void AddSerialMaster(SerialMaster.MasterComponent component) => _port.ConnectComponent(component);

    internal void AddModbusSlave(SlaveComponent component) => _port.ConnectComponent(component);

    /// <summary>
    /// Runs after the slave's AddUartInterface, so the usage count includes the new UART. For
    /// example, if another UART already targets the same component, the count is 2 and the events
    /// are UartAdded plus MultipleUartUsageDetected listing both ids. With a count of 1, only
    /// UartAdded is returned.
    /// </summary>
    internal IEnumerable<DomainEvent> AddModbusUartInterface(UartInterface uart, Guid parentComponentUId)
        => _port
            .GetConnectedComponents()
            .OfType<SlaveComponent>()
            .SingleOrDefault(slave => slave.UniqueId == parentComponentUId)
            .AsOption()
            .ThrowIfNone<InvalidOperationException>()
            .Tap(slave => slave.AddUartInterface(uart))
            .Map(_ => new ModbusSlaveEvents.UartAdded[] { new(uart.FileNames.ComponentName, uart.UniqueId, uart.Content) }
                .Concat<DomainEvent>(FindUsagesUartUIdsBy(uart.TargetComponentId)
                    .AsOption()
                    .Map(uartUIds => uartUIds.Count() > 1
                        ? [new MultipleUartUsageDetected(uartUIds)]
                        : Array.Empty<MultipleUartUsageDetected>())
                    .Unwrap()))
            .Unwrap();

    /// <summary>
    /// Same parent lookup as a slave UART, but nothing is returned: the Option result is discarded
    /// once the server has been added.
    /// </summary>
    internal void AddTcpServer(TcpServerInterface tcp, Guid parentComponentUId)
        => _port
           .GetConnectedComponents()
           .OfType<SlaveComponent>()
           .SingleOrDefault(slave => slave.UniqueId == parentComponentUId)
           .AsOption()
           .ThrowIfNone<InvalidOperationException>()
           .Tap(slave => slave.AddTcpServer(tcp))
           .Ignore();

    /// <summary>
    /// Looks up a TCP master rather than a slave; GetOrElse with a throwing lambda gives the same
    /// InvalidOperationException as ThrowIfNone when no master matches.
    /// </summary>
    internal void AddTcpSlave(global::ProjectTree.Application.Domain.Project.ModbusMaster.Tcp.SlaveComponent component, Guid parentComponentUId)
        => _port
           .GetConnectedComponents()
           .OfType<MasterComponent>()
           .SingleOrDefault(master => master.UniqueId == parentComponentUId)
           .AsOption()
           .GetOrElse(() => throw new InvalidOperationException())
           .AddSlave(component);

    /// <summary>
    /// The connection groups are handed to the master's AddComponent. The event carries a snapshot
    /// taken after the add, and no multiple-usage check is made for serial UARTs.
    /// </summary>
    internal IEnumerable<DomainEvent> AddSerialUartInterface(global::ProjectTree.Application.Domain.Project.ModbusMaster.Serial.UartInterface uart, Guid masterComponentUId, FList<string> connectionGroups)
        => _port.GetConnectedComponents()
            .OfType<SerialMaster.MasterComponent>()
            .SingleOrDefault(master => master.UniqueId == masterComponentUId)
            .AsOption()
            .ThrowIfNone<InvalidOperationException>()
            .Tap(master => master.AddComponent(uart, connectionGroups))
            .Map(_ => FList<SerialMasterEvents.UartAdded>.Empty.Add(new SerialMasterEvents.UartAdded(uart.CreateSnapshot())))
            .Unwrap();

    internal IEnumerable<DomainEvent> AddSerialSlave(global::ProjectTree.Application.Domain.Project.ModbusMaster.Serial.SlaveComponent slave, Guid masterComponentUId, FList<string> connectionGroups)
        => _port.GetConnectedComponents()
            .OfType<SerialMaster.MasterComponent>()
            .SingleOrDefault(master => master.UniqueId == masterComponentUId)
            .AsOption()
            .ThrowIfNone<InvalidOperationException>()
            .Tap(master => master.AddComponent(slave, connectionGroups))
            .Map(_ => FList<SerialMasterEvents.SlaveAdded>.Empty.Add(new SerialMasterEvents.SlaveAdded(slave.CreateSnapshot())))
            .Unwrap();

    /// <summary>
    /// A direct port component is disconnected and yields CommunicationComponentRemoved. Otherwise
    /// the exactly-one composite holding the id removes it and its own events are returned. If the
    /// removed item is a UartInterface, it is looked up before the composite's RemoveComponentBy is
    /// called so its TargetComponentId is still known. If exactly one UART then remains on that
    /// target, MultipleUartUsageFixed is appended: with UARTs A and B on one target, removing B
    /// names A. An id found nowhere throws InvalidOperationException.
    /// </summary>
    public IEnumerable<DomainEvent> RemoveComponentBy(Guid componentUId)
        => _port.GetConnectedComponents()
                .SingleOrDefault(c => c.UniqueId == componentUId)
                .AsOption()
                .Match(c => Prelude.Some(Unit.Default)
                                   .Tap(_ => _port.DisconnectComponent(d => d.UniqueId == componentUId))
                                   .Map(_ => new CommunicationComponentRemoved[] { new(componentUId) })
                                   .Unwrap(),
                       () => FindParentCompositeComponentBy(componentUId)
                                   .Map(composite => Some(FindComponentsBy(c => c.UniqueId == componentUId)
                                                            .OfType<UartInterface>()
                                                            .SingleOrDefault()
                                                            .AsOption())
                                                     .Map(uart => (Composite: composite.RemoveComponentBy(componentUId), Uart: uart))
                                                     .Map(t => t.Composite.Concat(t.Uart.Match(uart => FindUsagesUartUIdsBy(uart.TargetComponentId)
                                                                                  .AsOption()
                                                                                  .Bind(uartUIds => uartUIds.Count() == 1
                                                                                      ? Some(uartUIds.Head)
                                                                                      : None)
                                                                                  .Match(uartUId => new MultipleUartUsageFixed[] { new(uartUId) },
                                                                                         () => []),
                                                                       () => [])))
                                                     .Unwrap())
                                   .ValueOrThrow(() => throw new InvalidOperationException()));

    /// <summary>
    /// Walks the tree depth-first in port order, placing each matching component before the matches
    /// from its own subtree. The node itself is never a candidate, only what its port holds.
    /// </summary>
    public IEnumerable<NewProjectComponent> FindComponentsBy(Func<NewProjectComponent, bool> predicate)
        => _port
           .GetConnectedComponents()
           .Aggregate(Enumerable.Empty<NewProjectComponent>(), (acc, current) => 
              Some(current)
               .Where(predicate)
               .Match(found => acc.Concat([found]), () => acc)
               .Concat(current is ICompositeProjectComponent composite
                           ? composite.FindComponentsBy(predicate)
                           : []));

    /// <summary>
    /// Direct port components only; nested children are reached through FindComponentsBy.
    /// </summary>
    public IEnumerable<NewProjectComponent> GetComponents() => _port.GetConnectedComponents();

    /// <summary>
    /// An unknown target id throws. A catalog entry whose TargetConnectionGroup differs (ordinal)
    /// from the port's group also throws rather than returning a failed Result. Otherwise the port
    /// decides whether one more component with that display name fits.
    /// </summary>
    public Result<Unit> CanAddComponent(string targetComponentId)
        => _connectableComponents
            .SingleOrDefault(component => string.Equals(component.TargetComponentId, targetComponentId, StringComparison.Ordinal))
            .AsOption()
            .ThrowIfNone<InvalidOperationException>()
            .Where(connectedComponent => string.Equals(_port.GetConnectionsGroup(), connectedComponent.TargetConnectionGroup, StringComparison.Ordinal))
            .Map(connectedComponent => _port.CanAddComponent(1, connectedComponent.DisplayName))
            .ThrowIfNone<InvalidOperationException>()
            .Unwrap();

    public override CommunicationsComponentSnapshot CreateSnapshot() 
        => new(UniqueId, InstanceName, _port.CreateSnapshot(), _connectableComponentsVisualConnectorId, _connectableComponents);

    /// <summary>
    /// Matches composites whose direct children contain the id. None gives None, and more than one
    /// makes SingleOrDefault throw.
    /// </summary>
    private Option<ICompositeProjectComponent> FindParentCompositeComponentBy(Guid childComponentUId)
        => FindComponentsBy(projectComponent => projectComponent is ICompositeProjectComponent composite && composite.GetComponents().Any(c => c.UniqueId == childComponentUId))
           .OfType<ICompositeProjectComponent>()
           .SingleOrDefault()
           .AsOption();

    /// <summary>
    /// string.Equals without a comparison argument is ordinal here. The result is the ids of every
    /// UartInterface in the tree that shares the target, including the one just added.
    /// </summary>
    private FList<Guid> FindUsagesUartUIdsBy(string targetUartId)
        => FindComponentsBy(component => component is UartInterface c && string.Equals(c.TargetComponentId, targetUartId))
            .ToFList()
            .Select(c => c.UniqueId);

    /// <summary>
    /// Each buildable component receives this node's UniqueId as its parent, and the outputs are
    /// concatenated in port order.
    /// </summary>
    internal FList<BuildedProjectComponent> Build()
        => _port
           .GetConnectedBuildableComponents()
           .SelectMany(component => component.Build(UniqueId, _connectableComponentsVisualConnectorId))
           .ToFList();
}
