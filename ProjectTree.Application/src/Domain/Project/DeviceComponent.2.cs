/*
 * A device node in the project tree that owns up to three optional child composites: a POU
 * container, a communications container and a task manager. Each child slot can be filled once.
 * Adding programs, tasks, interfaces or links then goes through the matching child, and it throws
 * InvalidOperationException when that child is missing, so the container must be added first. The
 * device can be rebuilt from a DeviceComponentSnapshot and captured back into one with
 * CreateSnapshot, which covers the children and connection settings. Build flattens the device and
 * its children into a list of BuildedProjectComponent entries.
 */
using AgentModel;
using FunctionalProgramming;
using UniformResourceName;
using ProjectTree.Application.Domain.Events;
namespace ProjectTree.Application.Domain.Project;

internal sealed class DeviceComponent : NewProjectComponent, IEditableComponent, IEditableInstanceName, ISavableComponent
{
    /// <summary>
    /// Kept for the device's whole life; the snapshot constructor rebuilds it from the snapshot's
    /// connection settings.
    /// </summary>
    private readonly ConnectionSettingsComponent _connectionSettings;
    /// <summary>
    /// Passed into the device's own Build entry and into the snapshot; the first constructor
    /// rejects it when blank.
    /// </summary>
    private readonly string _targetComponentId;
    private readonly string _visualConnectorId;
    internal string ModificationName { get; }

    public string TargetUniqueId { get; }

    public ComponentEditorInfo Content { get; }

    public ComponentFileNames FileNames { get; set; }

    internal static readonly Urn PluginUrn = Urn.FromNss("device_settings_editor.plugin");
    internal static readonly Urn ConnectionSettingsPluginUrn = Urn.FromNss("device_connection_settings_editor.plugin");

    /// <summary>
    /// Empty until the matching Add method or the snapshot fills them; the Add methods refuse to
    /// replace a filled slot.
    /// </summary>
    private Option<PouComponent> _pouComponent = Option.None;
    private Option<CommunicationsComponent> _communicationComponent = Option.None;
    private Option<TaskManagerComponent> _taskManager = Option.None;

    /// <summary>
    /// Content is always built here from PluginUrn and the display name, while the snapshot
    /// constructor takes Content as stored.
    /// </summary>
    public DeviceComponent(Guid uniqueId, ComponentFileNames fileNames, string name, string displayName, ConnectionSettingsComponent connectionSettings, string targetComponentId, string modificationName, string targetUniqueId, string visualConnectorId)
        : base(uniqueId, name)
    {
        // Null, empty and whitespace-only ids are all rejected, although the exception type says
        // null.
        if (string.IsNullOrWhiteSpace(targetComponentId))
        {
            throw new ArgumentNullException();
        }
        Content = new ComponentEditorInfo(PluginUrn, displayName);
        FileNames = fileNames;
        _targetComponentId = targetComponentId;
        ModificationName = modificationName;
        TargetUniqueId = targetUniqueId;
        _connectionSettings = connectionSettings;
        _visualConnectorId = visualConnectorId;
    }

    /// <summary>
    /// Does not repeat the blank target id check, so a snapshot's stored values are accepted as
    /// they are.
    /// </summary>
    public DeviceComponent(DeviceComponentSnapshot snapshot)
        : base(snapshot.UniqueId, snapshot.Name)
    {
        TargetUniqueId = snapshot.TargetUniqueId;
        ModificationName = snapshot.ModificationName;
        FileNames = snapshot.FileNames;
        Content = snapshot.Content;
        _targetComponentId = snapshot.TargetComponentId;
        // Each child present in the snapshot is rebuilt through its own CreateComponent; an absent
        // child leaves the slot empty.
        _pouComponent = snapshot.PouComponent.Map(static pou => pou.CreateComponent()).OrElse(Option.None);
        _taskManager = snapshot.TaskManagerComponent.Map(taskManager => taskManager.CreateComponent()).OrElse(Option.None);
        _communicationComponent = snapshot.CommunicationComponent.Map(static communication => communication.CreateComponent()).OrElse(Option.None);
        _connectionSettings = new ConnectionSettingsComponent(snapshot.ConnectionSettings);
        _visualConnectorId = snapshot.VisualConnectorId;
    }

    /// <summary>
    /// The search order is communications, then task manager, then POU, and results are streamed
    /// lazily in that order.
    /// </summary>
    internal IEnumerable<NewProjectComponent> FindComponentsBy(Func<NewProjectComponent, bool> predicate)
    {
        return FindComponentsBy(predicate, _communicationComponent)
            .Concat(FindComponentsBy(predicate, _taskManager))
            .Concat(FindComponentsBy(predicate, _pouComponent));
    }

    internal Option<NewProjectComponent> FindComponentBy(Guid componentUId)
    {
        // The first composite with a match wins, so later composites are not searched;
        // SingleOrDefault throws if one composite holds two components with the same id.
        return FindComponentsBy(component => component.UniqueId == componentUId, _communicationComponent).SingleOrDefault().AsOption().OrElse( 
                () => FindComponentsBy(component => component.UniqueId == componentUId, _taskManager).SingleOrDefault().AsOption().OrElse(
                () => FindComponentsBy(component => component.UniqueId == componentUId, _pouComponent).SingleOrDefault())
            );
    }

    /// <summary>
    /// Shared walker for the three optional child slots: an empty slot contributes nothing.
    /// </summary>
    private static IEnumerable<NewProjectComponent> FindComponentsBy<TComposite>(Func<NewProjectComponent, bool> predicate, Option<TComposite> composite)
        where TComposite : NewProjectComponent
    {
        return composite.Match(Compose, static () => Array.Empty<NewProjectComponent>());

        IEnumerable<NewProjectComponent> Compose(TComposite comp)
        {
            // The composite itself is tested before its descendants, so it comes first in the
            // results when it matches.
            if (predicate(comp))
            {
                yield return comp;
            }
            // A composite that is not an ICompositeProjectComponent is treated as a leaf, and its
            // own match is the only possible result.
            if (comp is not ICompositeProjectComponent c)
            {
                yield break;
            }
            foreach (var item in c.FindComponentsBy(predicate))
            {
                yield return item;
            }
        }
    }

    internal ConnectionSettingsComponent GetConnectionSettings()
    {
        return _connectionSettings;
    }

    /// <summary>
    /// The result tells the caller whether a rename happened; the comparison is culture-aware and
    /// case-sensitive, so "Dev" to "dev" counts as a change.
    /// </summary>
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
    /// Starts with the device's own entry, then adds the builds of the POU, the communications and
    /// the task manager in that order, each through AddRangeFirst; an absent child adds nothing.
    /// </summary>
    internal FList<BuildedProjectComponent> Build()
    {
        return Option.Some(FList<BuildedProjectComponent>.Empty)
            .Map(list => list.AddFirst(
                new BuildedProjectComponent(UniqueId, Content.PluginUrn, _targetComponentId, Option.None, _visualConnectorId)))
            .Bind(list => _pouComponent.Map(communicationsComponent => list.AddRangeFirst(communicationsComponent.Build())).OrElse(list))
            .Bind(list => _communicationComponent.Map(communicationsComponent => list.AddRangeFirst(communicationsComponent.Build())).OrElse(list))
            .Bind(list => _taskManager.Map(communicationsComponent => list.AddRangeFirst(communicationsComponent.Build())).OrElse(list))
            .Unwrap();
    }

    public override DeviceComponentSnapshot CreateSnapshot()
    {
        return new DeviceComponentSnapshot(UniqueId, Content, Name, FileNames, _targetComponentId, _communicationComponent.Map(static c => c.CreateSnapshot()), ModificationName, TargetUniqueId, _connectionSettings.CreateSnapshot(), _pouComponent.Map(static p => p.CreateSnapshot()), _taskManager.Map(static t => t.CreateSnapshot()), _visualConnectorId);
    }

    /// <summary>
    /// Fails when a POU container is already present, so a second call cannot replace the existing
    /// one and its programs.
    /// </summary>
    internal void AddPou(PouComponent component)
    {
        _pouComponent.Match(static _ => throw new InvalidOperationException(), () => _pouComponent = component);
    }

    /// <summary>
    /// These three additions need the POU container from AddPou; otherwise they throw.
    /// </summary>
    internal void AddProgram(ProgramComponent component)
    {
        _pouComponent.Match(pou => pou.AddProgram(component), static () => throw new InvalidOperationException());
    }

    internal void AddFunction(FunctionComponent component)
    {
        _pouComponent.Match(pou => pou.AddFunction(component), static () => throw new InvalidOperationException());
    }

    internal void AddFunctionBlock(FunctionBlockComponent component)
    {
        _pouComponent.Match(pou => pou.AddFunctionBlock(component), static () => throw new InvalidOperationException());
    }

    internal IEnumerable<DomainEvent> RemovePouComponentBy(Guid componentUId)
    {
        return _pouComponent.Match(pou => pou.RemoveComponentBy(componentUId), static () => throw new InvalidOperationException());
    }

    /// <summary>
    /// Returns what the POU container's own search yields for a predicate that is always true, or
    /// an empty sequence when there is no POU container.
    /// </summary>
    internal IEnumerable<NewProjectComponent> GetConnectedPouComponents()
    {
        return _pouComponent.Match(static pou => pou.FindComponentsBy(static _ => true), static () => Array.Empty<NewProjectComponent>());
    }

    /// <summary>
    /// Unlike its siblings, this reaches the communications container through GetOrElse, but it
    /// still throws when the container is absent.
    /// </summary>
    public void AddModbusSlaveDevice(ModbusSlaveDeviceComponent component, Guid parentComponentUId)
    {
        _communicationComponent.GetOrElse(static () => throw new InvalidOperationException()).AddModbusSlaveDevice(component, parentComponentUId);
    }

    internal IEnumerable<DomainEvent> AddUartInterface(UartInterface uart, Guid parentComponentUId)
    {
        return _communicationComponent.Match(communication => communication.AddUartInterface(uart, parentComponentUId), static () => throw new InvalidOperationException());
    }

    internal void AddTcpServer(TcpServerInterface tcp, Guid parentComponentUId)
    {
        _communicationComponent.Match(communication => communication.AddTcpServer(tcp, parentComponentUId), static () => throw new InvalidOperationException());
    }

    internal void AddModbusMaster(ModbusMasterComponent component)
    {
        _communicationComponent.Match(communication => communication.AddModbusMaster(component), static () => throw new InvalidOperationException());
    }

    internal void AddModbusSlave(ModbusSlaveComponent component)
    {
        _communicationComponent.Match(communication => communication.AddModbusSlave(component), static () => throw new InvalidOperationException());
    }

    internal IEnumerable<NewProjectComponent> GetConnectedCommunicationComponents()
    {
        return _communicationComponent.Match(static communication => communication.FindComponentsBy(static _ => true), static () => Array.Empty<NewProjectComponent>());
    }

    internal void AddCommunication(CommunicationsComponent component)
    {
        _communicationComponent.Match(static _ => throw new InvalidOperationException(), () => _communicationComponent = component);
    }

    internal IEnumerable<DomainEvent> RemoveCommunicationComponentBy(Guid componentUId)
    {
        // Unlike the task and POU removals, a missing communications container yields no events
        // instead of throwing.
        return _communicationComponent.Match(communication => communication.RemoveComponentBy(componentUId), static () => Array.Empty<DomainEvent>());
    }

    internal void AddTaskManager(TaskManagerComponent component)
    {
        _taskManager.Match(static _ => throw new InvalidOperationException(), () => _taskManager = component);
    }

    internal void AddTask(TaskComponent component)
    {
        _taskManager.Match(taskManager => taskManager.AddTask(component), static () => throw new InvalidOperationException());
    }

    internal IEnumerable<DomainEvent> RemoveTaskComponentBy(Guid componentUId)
    {
        return _taskManager.Match(taskManager => taskManager.RemoveComponentBy(componentUId), static () => throw new InvalidOperationException());
    }

    internal IEnumerable<NewProjectComponent> GetConnectedTaskManagerComponents()
    {
        return _taskManager.Match(static taskManager => taskManager.FindComponentsBy(static _ => true), static () => Array.Empty<NewProjectComponent>());
    }

    /// <summary>
    /// Needs a task manager and throws without one; the POU is optional and only supplies the
    /// program names to check against.
    /// </summary>
    internal IEnumerable<DomainEvent> AddProgramLinksToTaskComponentBy(Guid taskComponentUId, FList<ProgramLink> programLinks)
    {
        // Every link is attached to the task first, whether or not its program exists. Then each
        // link is compared, ignoring case, with the names of the POU's ProgramComponent children.
        // Links "Main" and "Aux" against the program "main" give ProgramLinkedToTask for Main and
        // NonExistentProgramLinkedToTask for Aux, with events in link order.
        return _taskManager.Match(taskManager => Option.Some(programLinks)
                .Tap(links => taskManager.LinkProgramsToTask(taskComponentUId, links)).Map(links => (links, _pouComponent.Match(static pou => pou.GetComponents().OfType<ProgramComponent>().Select(static p => p.Name), static () => Array.Empty<string>())))
                .Map(tuple => tuple.Apply((links, programNames) =>
                    Option.Some(Unit.Default).Map(_ => links.Aggregate(FList<DomainEvent>.Empty, (acc, current) =>
                        acc.AddLast(!programNames.Any(existName => string.Equals(current.ProgramName, existName, StringComparison.OrdinalIgnoreCase))
                            ? new NonExistentProgramLinkedToTask(current, taskComponentUId)
                            : new ProgramLinkedToTask(current, taskComponentUId))))).Unwrap()), static () => throw new InvalidOperationException())
            .ValueOrThrow(static () => throw new InvalidOperationException());
    }

    internal void RemoveProgramLinkFromTaskComponentBy(Guid taskComponentUId, ProgramLink programLink)
    {
        _taskManager.Match(taskManager => taskManager.UnlinkProgramFromTask(taskComponentUId, programLink), static () => throw new InvalidOperationException());
    }

    internal void UpdateProgramLinkOrder(Guid taskComponentUId, string programName, int oldOrder, int newOrder)
    {
        _taskManager.Match(taskManager => taskManager.UpdateProgramLinkOrder(taskComponentUId, programName, oldOrder, newOrder), static () => throw new InvalidOperationException());
    }
}
