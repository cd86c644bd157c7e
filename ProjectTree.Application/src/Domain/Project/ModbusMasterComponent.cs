/*
 * Represents a Modbus master in the project tree as a composite node whose connected slave devices
 * live in a ProjectComponentPort. Devices are added through the port and removed by id, with a
 * CommunicationComponentRemoved event returned. They can be searched recursively and are
 * snapshotted together with the port. When built, the master's own record is tied to a visual
 * connector, while connected components are built with the master's id as parent and no connector.
 */
using AgentModel;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Events;

namespace ProjectTree.Application.Domain.Project;

internal sealed class ModbusMasterComponent : NewProjectComponent, ICompositeProjectComponent, ISavableComponent,
    IEditableInstanceName, IEditableComponent, IComponent<ModbusMasterComponentSnapshot>, IBuildableComponent
{
    private readonly ProjectComponentPort _port;

    public ComponentEditorInfo Content { get; }
    public ComponentFileNames FileNames { get; set; }
    private string TargetComponentId { get; }
    
    internal ModbusMasterComponent(Guid uniqueId, ComponentEditorInfo content, string name,
        string targetComponentId, ComponentFileNames fileNames, ProjectComponentPort port) 
        : base(uniqueId, name)
    {
        Content = content;
        TargetComponentId = targetComponentId;
        FileNames = fileNames;
        _port = port;
    }
    
    /// <summary>
    /// Returns the kinds the port may accept, not what is connected; GetComponents gives the
    /// connected ones.
    /// </summary>
    internal FList<ConnectableComponent> GetConnectableComponents()
    {
        return _port.ConnectableComponents;
    }
    
    /// <summary>
    /// Passes through the port's limit unchanged, including an empty Option.
    /// </summary>
    internal Option<int> GetMaxConnectableComponentsCount()
    {
        return _port.GetMaxCount();
    }

    public void AddModbusSlaveDevice(ModbusSlaveDeviceComponent component)
    {
        _port.ConnectComponent(component);
    }

    public override ModbusMasterComponentSnapshot CreateSnapshot()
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
    /// The event carries the requested id even when the predicate matched nothing, because the port
    /// reports nothing back about what it removed.
    /// </summary>
    public IEnumerable<DomainEvent> RemoveComponentBy(Guid componentUId)
    {
        _port.DisconnectComponent(component => component.UniqueId == componentUId);
        return [new CommunicationComponentRemoved(componentUId)];
    }

    public IEnumerable<NewProjectComponent> FindComponentsBy(Func<NewProjectComponent, bool> predicate)
    {
        // Depth-first fold: each connected component is added when it matches, then, if it is
        // composite, its own matches follow. For example, children A (matching) and B (not
        // matching, holding matching C) give A, C. The master itself is never tested.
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
        // A missing connector id for the master throws InvalidOperationException before any child
        // is built. Otherwise the master's record is joined by records from every buildable
        // connected component, each built with this master's UniqueId as parent and no connector.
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
