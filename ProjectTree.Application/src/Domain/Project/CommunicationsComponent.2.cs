/*
 * Holds one communications branch of the project tree. It keeps a port of connected components
 * (Modbus masters and slaves, which hold their own children) and a visual connector id. The add
 * methods look up a parent by unique id among the port's direct children, throw
 * InvalidOperationException if it is missing, and then delegate to it. Adding or removing a UART
 * returns domain events, and these include events for several UARTs sharing a target. The sharing
 * check searches the whole subtree through FindComponentsBy. CreateSnapshot and Build pass the
 * port's state and the connector id down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AgentModel;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Events;

namespace ProjectTree.Application.Domain.Project;

internal sealed class CommunicationsComponent : NewProjectComponent, ICompositeProjectComponent, IComponent<CommunicationsComponentSnapshot>
{
    /// <summary>
    /// Owns the directly connected components; every lookup and search starts from the port's
    /// connected list.
    /// </summary>
    private readonly  ProjectComponentPort _port;
    private readonly string _connectableComponentsVisualConnectorId;

    public CommunicationsComponent(Guid uniqueId, string name, ProjectComponentPort port, string connectableComponentsVisualConnectorId)
        : base(uniqueId, name)
    {
        _port = port;
        _connectableComponentsVisualConnectorId = connectableComponentsVisualConnectorId;
    }

    internal FList<ConnectableComponent> GetConnectableComponents()
    {
        return _port.ConnectableComponents;
    }

    internal Option<int> GetMaxConnectableComponentsCount()
    {
        return _port.GetMaxCount();
    }

    internal void AddModbusMaster(ModbusMasterComponent component)
    {
        _port.ConnectComponent(component);
    }

    internal void AddModbusSlave(ModbusSlaveComponent component)
    {
        _port.ConnectComponent(component);
    }

    /// <summary>
    /// The slave must be a direct port child; SingleOrDefault also throws if two share the id.
    /// UartAdded is always emitted. The shared-target count runs after the Tap, so it includes the
    /// new UART: with one UART already targeting "X", adding a second gives count 2 and one
    /// MultipleUartUsageDetected carrying both ids.
    /// </summary>
    internal IEnumerable<DomainEvent> AddUartInterface(UartInterface uart, Guid parentComponentUId)
    {
        return  _port.GetConnectedComponents()
            .OfType<ModbusSlaveComponent>()
            .SingleOrDefault(slave => slave.UniqueId == parentComponentUId)
            .AsOption()
            .IfNone(() => throw new InvalidOperationException())
            .Tap(slave => slave.AddUartInterface(uart))
            .Map(_ => new DomainEvent[]
            {
                new UartAdded(uart.Name, uart.UniqueId, uart.Content)
            }.Concat(
                FindUsagesUartUIdsBy(uart.TargetComponentId)
                    .AsOption()
                    .Map(uartUIds => uartUIds.Count() > 1
                        ? new MultipleUartUsageDetected[]
                        {
                            new MultipleUartUsageDetected(uartUIds)
                        }
                        : Array.Empty<MultipleUartUsageDetected>()
                    )
                    .Unwrap()
            ))
            .Unwrap();
    }

    /// <summary>
    /// Uses the same slave lookup as AddUartInterface but returns no events, so adding a TCP server
    /// never triggers the shared-target check.
    /// </summary>
    internal void AddTcpServer(TcpServerInterface tcp, Guid parentComponentUId)
    {
        _port.GetConnectedComponents()
            .OfType<ModbusSlaveComponent>()
            .SingleOrDefault(slave => slave.UniqueId == parentComponentUId)
            .AsOption()
            .IfNone(() => throw new InvalidOperationException())
            .Tap(slave => slave.AddTcpServer(tcp))
            .Ignore();
    }

    /// <summary>
    /// Here the parent must be a master, not a slave; a slave id throws just like an unknown one.
    /// </summary>
    internal void AddModbusSlaveDevice(ModbusSlaveDeviceComponent component, Guid parentComponentUId)
    {
        _port.GetConnectedComponents().OfType<ModbusMasterComponent>().SingleOrDefault(master => master.UniqueId == parentComponentUId)
            .AsOption()
            .GetOrElse(() => throw new InvalidOperationException())
            .AddModbusSlaveDevice(component);
    }

    /// <summary>
    /// A direct port child is disconnected and reported as CommunicationComponentRemoved. Otherwise
    /// the composite whose direct children contain the id is found anywhere below, or the call
    /// throws, and that parent's events are returned. If the removed item was a UART, it is
    /// captured before the parent's call. Its target is then recounted: exactly one remaining UART
    /// yields MultipleUartUsageFixed. Example: two target "X" and one is removed, leaving one, so
    /// the event fires. Zero or two or more remaining yield nothing.
    /// </summary>
    public IEnumerable<DomainEvent> RemoveComponentBy(Guid componentUId)
    {
        return _port.GetConnectedComponents().SingleOrDefault(c => c.UniqueId == componentUId)
            .AsOption()
            .Match(c =>
            {
                return Prelude.Some(Unit.Default)
                    .Tap(_ => _port.DisconnectComponent(d => d.UniqueId == componentUId))
                    .Map(_ => new DomainEvent[]
                    {
                        new CommunicationComponentRemoved(componentUId)
                    })
                    .Unwrap();
            }, () => 
                FindParentCompositeComponentBy(componentUId)
                    .Map(composite => Prelude.Some(FindComponentsBy(c => c.UniqueId == componentUId)
                            .OfType<UartInterface>()
                            .SingleOrDefault()
                            .AsOption())
                        .Map(uart => (composite.RemoveComponentBy(componentUId), uart))
                        .Map(t => t.Item1.Concat(
                            t.Item2.Match(uart =>
                                    FindUsagesUartUIdsBy(uart.TargetComponentId)
                                        .AsOption()
                                        .Bind(uartUIds => uartUIds.Count() == 1
                                            ? Prelude.Some(uartUIds.Head)
                                            : Prelude.None
                                        )
                                        .Match(uartUId => new MultipleUartUsageFixed[]
                                            {
                                                new MultipleUartUsageFixed(uartUId)
                                            },
                                            () => Array.Empty<MultipleUartUsageFixed>()),
                                () => Array.Empty<MultipleUartUsageFixed>())))
                        .Unwrap())
                    .ValueOrThrow(() => throw new InvalidOperationException()));
    }

    /// <summary>
    /// Depth-first pre-order walk: each connected component is added if it matches, followed by its
    /// composite descendants. The component itself is never part of the result.
    /// </summary>
    public IEnumerable<NewProjectComponent> FindComponentsBy(Func<NewProjectComponent, bool> predicate)
    {
        return _port.GetConnectedComponents()
            .Aggregate(Enumerable.Empty<NewProjectComponent>(), (acc, current) =>
            {
                return Prelude.Some(current)
                    .Where(predicate)
                    .Match(found => acc.Concat(new[] { found }), () => acc)
                    .Concat(current is ICompositeProjectComponent composite 
                        ? composite.FindComponentsBy(predicate)
                        : Array.Empty<NewProjectComponent>());
            });
    }

    public IEnumerable<NewProjectComponent> GetComponents()
    {
        return _port.GetConnectedComponents();
    }

    public override CommunicationsComponentSnapshot CreateSnapshot()
    {
        return new CommunicationsComponentSnapshot(UniqueId, Name, _port.CreateSnapshot(),
            _connectableComponentsVisualConnectorId);
    }

    /// <summary>
    /// Matches composites whose direct children include the id. SingleOrDefault throws if two
    /// composites list the same child.
    /// </summary>
    private Option<ICompositeProjectComponent> FindParentCompositeComponentBy(Guid childComponentUId)
    {
        return FindComponentsBy(projectComponent => projectComponent is ICompositeProjectComponent composite &&
                                                    composite.GetComponents().Any(c => c.UniqueId == childComponentUId))
            .OfType<ICompositeProjectComponent>()
            .SingleOrDefault()
            .AsOption();
    }

    /// <summary>
    /// string.Equals is ordinal here, so target ids that differ only in case are counted as
    /// different targets.
    /// </summary>
    private FList<Guid> FindUsagesUartUIdsBy(string targetUartId)
    {
        return FindComponentsBy(component => component is UartInterface c && string.Equals(c.TargetComponentId, targetUartId))
            .ToFList()
            .Select(c => c.UniqueId);
    }

    /// <summary>
    /// Only buildable components are built, each with this component's UniqueId as parent and the
    /// shared connector id; results are flattened into one list.
    /// </summary>
    internal FList<BuildedProjectComponent> Build()
    {
        return _port.GetConnectedBuildableComponents()
            .SelectMany(component => component.Build(UniqueId, _connectableComponentsVisualConnectorId))
            .ToFList();
    }
}
