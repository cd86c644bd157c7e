/*
 * Represents a Modbus slave in the project tree as a composite node whose UART and TCP server
 * interfaces are attached through one ProjectComponentPort. Interfaces are added through the port
 * and removed by id, with a CommunicationInterfaceRemoved event returned. They can be searched
 * recursively and snapshotted along with the port. When built, the slave yields its own record
 * tied to a visual connector plus records for its buildable interfaces, which get the slave's id
 * as parent.
 */
using AgentModel;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Events;

namespace ProjectTree.Application.Domain.Project;

internal sealed class ModbusSlaveComponent : NewProjectComponent, ICompositeProjectComponent, IEditableInstanceName, 
    ISavableComponent, IEditableComponent, IComponent<ModbusSlaveComponentSnapshot>, IBuildableComponent
{
    private readonly ProjectComponentPort _port;

    public ComponentEditorInfo Content { get; }
    public ComponentFileNames FileNames { get; set; }
    private string TargetComponentId { get; }
    
    internal ModbusSlaveComponent(Guid uniqueId, ComponentEditorInfo content, string name,
        string targetComponentId, ComponentFileNames fileNames, ProjectComponentPort port) 
        : base(uniqueId, name)
    {
        Content = content;
        TargetComponentId = targetComponentId;
        FileNames = fileNames;
        _port = port;
    }
    
    /// <summary>
    /// Lists the kinds the port may accept, as opposed to the connected interfaces returned by
    /// GetComponents.
    /// </summary>
    internal FList<ConnectableComponent> GetConnectableComponents()
    {
        return _port.ConnectableComponents;
    }
    
    /// <summary>
    /// The limit comes straight from the port and may be empty.
    /// </summary>
    internal Option<int> GetMaxConnectableComponentsCount()
    {
        return _port.GetMaxCount();
    }

    /// <summary>
    /// UART and TCP server interfaces share the same port, so any cap from
    /// GetMaxConnectableComponentsCount covers both kinds together.
    /// </summary>
    public void AddUartInterface(UartInterface uart)
    {
        _port.ConnectComponent(uart);
    }
    
    public void AddTcpServer(TcpServerInterface tcp)
    {
        _port.ConnectComponent(tcp);
    }

    public override ModbusSlaveComponentSnapshot CreateSnapshot()
    {
        return new(UniqueId, Name, Content, this.FileNames, TargetComponentId, _port.CreateSnapshot());
    }

    public bool ChangeInstanceName(string name)
    {
        if (string.Equals(Name, name, StringComparison.CurrentCulture))
        {
            return false;
        }

        Name = name;
        return true;
    }

    /// <summary>
    /// The event is returned for the given id whether or not an interface with that id was
    /// connected.
    /// </summary>
    public IEnumerable<DomainEvent> RemoveComponentBy(Guid componentUId)
    {
        _port.DisconnectComponent(component => component.UniqueId == componentUId);
        return [new CommunicationInterfaceRemoved(componentUId)];
    }

    public IEnumerable<NewProjectComponent> FindComponentsBy(Func<NewProjectComponent, bool> predicate)
    {
        // Collects matching interfaces, then recurses into any that are composite; the slave
        // itself is never tested. For example, a matching UART and a non-matching TCP server give
        // just the UART.
        return _port.GetConnectedComponents().Aggregate(Enumerable.Empty<NewProjectComponent>(), 
            (acc, current) => Prelude.Some(current)
                .Where(predicate)
                .Match(found => acc.Concat([found]), () => acc)
                .Concat(current is ICompositeProjectComponent composite
                    ? composite.FindComponentsBy(predicate)
                    :Enumerable.Empty<NewProjectComponent>()));
    }

    public IEnumerable<NewProjectComponent> GetComponents()
    {
        return _port.GetConnectedComponents();
    }

    public FList<BuildedProjectComponent> Build(Guid parentComponentUId, Option<string> visualConnectorId)
    {
        // Throws InvalidOperationException without a connector id. Otherwise the result holds the
        // slave's record plus each buildable interface's records, built with this slave's UniqueId
        // as parent and no connector.
        return visualConnectorId.IfNone(() => throw new InvalidOperationException())
            .Map(connectorId => FList<BuildedProjectComponent>.Empty
                .AddFirst(new BuildedProjectComponent(UniqueId, Content.PluginUrn, TargetComponentId,
                Prelude.None, connectorId)))
            .Map(list => list.AddRangeFirst(
                _port.GetConnectedBuildableComponents().SelectMany(component => component.Build(UniqueId, Prelude.None))
                    .ToFList()))
            .Unwrap();
    }
}
