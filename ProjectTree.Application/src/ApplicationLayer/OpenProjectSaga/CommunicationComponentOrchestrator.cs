/*
 * Restores one saved communication component into the loaded project as a three-step saga. The
 * first step loads the device target and the target component, resolves the saved file names
 * against the project folder, announces the opening and asks the editor plug-in to open the files.
 * The plug-in's reply fills the option fields that the second step reads. The second step
 * registers domain event handlers, then updates the project with the add command that matches the
 * plug-in component's runtime type. Those handlers record the editor info, publish the opened
 * event and start the child orchestrators. The third step verifies the component using the
 * recorded plugin URN, and any failure marks the component as unavailable.
 */
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations;
using AgentModel.Implementations.Saga;
using FunctionalProgramming;
using MessageBus;
using MessageBus.MessageHeaders;
using JalmenexAlta.Messages.Commands;
using PluginsBridge.Messages;
using PluginsBridge.Messages.CommandResults;
using PluginsBridge.Messages.Commands;
using ProjectTree.Application.BoundaryObjects;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.Project.Commands;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Messages.DeviceTargetRepository;
using ProjectTree.Messages.Events;
using static FunctionalProgramming.OptionExtensions;
using static FunctionalProgramming.Prelude;
using DeviceTarget = ProjectTree.Application.Domain.DeviceTarget;
using Project = ProjectTree.Application.Domain.Project;
using DomainEvents = ProjectTree.Application.Domain.Events;
using ModbusMasterTcp = ProjectTree.Application.Domain.Project.ModbusMaster.Tcp;

namespace ProjectTree.Application.ApplicationLayer.OpenProjectSaga;

internal sealed partial class CommunicationComponentOrchestrator : Orchestrator
{
    private readonly IAgent<Exception> _errorHandler;
    private readonly IMessageBus _messageBus;
    /// <summary>
    /// Supplies the target component id and saved file names for the first step, and the children
    /// that StartOrchestartorsByChildren turns into child orchestrators.
    /// </summary>
    private readonly DeserializedProjectComponentData _deserializedData;
    private readonly string _deviceTargetUId;
    /// <summary>
    /// The project file whose path is the base for every saved component file name.
    /// </summary>
    private readonly SingleFileName _projectFileName;
    /// <summary>
    /// Identity of the component being opened, used in the opening, verify and unavailable
    /// messages.
    /// </summary>
    private readonly Guid _componentUId;
    /// <summary>
    /// Parent of this component in the tree; the TCP slave, TCP server, UART and serial child add
    /// commands attach the new component under it.
    /// </summary>
    private readonly Guid _parentComponentUId;
    /// <summary>
    /// Device that receives every add command; the device modification id is also looked up by it.
    /// </summary>
    private readonly Guid _deviceUId;
    private readonly IRepositoryAgent<DeviceTarget.DeviceTarget> _deviceTargetRepo;
    private readonly IFileSystemManager _fileSystemManager;
    private readonly IReturnAddress _returnAddress;
    private readonly IDomainHandlers _domainHandlers;
    private readonly Trigger _trigger;
    /// <summary>
    /// Creates one orchestrator per child component, so the same saga repeats down the tree.
    /// </summary>
    private readonly ICommunicationComponentOrchestratorFactory _componentOrchestratorFactory;
    private readonly IRepositoryAgent<Project.Project> _projectRepo;
    private readonly ICreatePortService _createPortService;
    private readonly IAgent _communicationsOrchestrator;
    /// <summary>
    /// Built once in the constructor from the project file name, so every saved file name is
    /// resolved against the same base path.
    /// </summary>
    private readonly Func<string, string> _getAbsolutePath;

    /// <summary>
    /// Filled only by a successful reply to OpenComponentFromFileCommand; its runtime type selects
    /// the add command in ExecuteAddComponentCommand, which unwraps it and so needs the first step
    /// to have finished.
    /// </summary>
    private Option<ProjectComponent> _projectComponent;
    /// <summary>
    /// Comes from the same reply; only the serial slave and serial UART add commands read it.
    /// </summary>
    private Option<ImmutableArray<string>> _connectionGroups;
    /// <summary>
    /// Set in the first step from GetComponent and read by all Create methods; it supplies the
    /// editor plug-in name, display name, id and connectors.
    /// </summary>
    private Option<DeviceTarget.Component> _targetComponent;
    /// <summary>
    /// Set together with _targetComponent; it gives the component name and the file set stored on
    /// the new project component.
    /// </summary>
    private Option<ComponentFileNames> _fileNames;
    /// <summary>
    /// Set in the first step as soon as the target loads, before the component lookup, so
    /// CreateModbusMaster can reach it later.
    /// </summary>
    private Option<DeviceTarget.DeviceTarget> _deviceTarget;
    /// <summary>
    /// Written once by whichever transactional handler fires, through Interlocked.Exchange, and
    /// read with Volatile.Read in VerifyComponent. A handler that finds it already set throws, so
    /// only one component can be opened per orchestrator.
    /// </summary>
    private ComponentEditorInfo? _openedComponentInfo;

    internal CommunicationComponentOrchestrator(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IMessageBus messageBus,
        DeserializedProjectComponentData deserializedData,
        string deviceTargetUId,
        SingleFileName projectFileName,
        Guid componentUId,
        Guid parentComponentUId,
        Guid deviceUId,
        IRepositoryAgent<DeviceTarget.DeviceTarget> deviceTargetRepo,
        IFileSystemManager fileSystemManager,
        IReturnAddress returnAddress,
        IDomainHandlers domainHandlers,
        Trigger trigger,
        ICommunicationComponentOrchestratorFactory componentOrchestratorFactory,
        IRepositoryAgent<Project.Project> projectRepo,
        ICreatePortService createPortService,
        IAgent communicationsOrchestrator)
        : base(errorHandler, logAgent)
    {
        _errorHandler = errorHandler;
        _messageBus = messageBus;
        _deserializedData = deserializedData;
        _deviceTargetUId = deviceTargetUId;
        _projectFileName = projectFileName;
        _componentUId = componentUId;
        _parentComponentUId = parentComponentUId;
        _deviceUId = deviceUId;
        _deviceTargetRepo = deviceTargetRepo;
        _fileSystemManager = fileSystemManager;
        _returnAddress = returnAddress;
        _domainHandlers = domainHandlers;
        _trigger = trigger;
        _componentOrchestratorFactory = componentOrchestratorFactory;
        _projectRepo = projectRepo;
        _createPortService = createPortService;
        _communicationsOrchestrator = communicationsOrchestrator;
        // Captures the project path now, so later lambdas only need a file name.
        _getAbsolutePath = GetAbsolutePath(_projectFileName);

        // Steps run in this order, and each one hands control on by calling ContinueSaga or
        // SagaFailure, so the next step starts only after the previous one reports.
        AddPivotingStep("OpenComponentFromFile", OpenComponentFromFile);
        AddRepeatableStep("AddComponentToProject", AddComponentToProject);
        AddRepeatableStep("VerifyComponent", VerifyComponent);
    }

    /// <summary>
    /// Loads the device target by its unique id and throws InvalidOperationException when it is
    /// absent. It then fetches the target component and file names, stores both, sends
    /// ComponentOpeningStartedEvent and sends OpenComponentFromFileCommand with a one-shot reply
    /// channel. The step itself never continues the saga. Only the reply does that: a success
    /// stores the plug-in component and connection groups and then calls ContinueSaga, while a
    /// failure calls SagaFailure. The command carries the resolved file names, the editor plug-in
    /// URN and the translated target component.
    /// </summary>
    private Task OpenComponentFromFile() =>
        _deviceTargetRepo
            .Ask<Option<DeviceTarget.DeviceTarget>>(new LoadDeviceTargetByUniqueId(_deviceTargetUId))
            .Then(target => target.ThrowIfNone<InvalidOperationException>())
            .Tap(target => _deviceTarget = target)
            .Map(deviceTarget =>
                Some()
                    .Tap(_ =>
                        GetComponent(_deserializedData, _deviceTargetUId, _getAbsolutePath)
                            .AsOption()
                            .Tap(tuple => _targetComponent = tuple.Item1)
                            .Tap(tuple => _fileNames = tuple.Item2)
                            .Tap(tuple => _messageBus.Send(
                                new ComponentOpeningStartedEvent(
                                    _componentUId,
                                    _parentComponentUId,
                                    tuple.Item2.ComponentName,
                                    UniformResourceName.Urn.FromNss(tuple.Item1.EditorPluginName))))
                            .Tap(tuple => _messageBus.Send(
                                new OpenComponentFromFileCommand(
                                    _returnAddress.CreateHeader<OpenComponentFromFileResult>(
                                        _returnAddress.CreateSingleMessageChannel<OpenComponentFromFileResult>(
                                            r => r.Handle(
                                                (projectComponent, connectionGroups) => Task.CompletedTask
                                                    .Then(() => _projectComponent = projectComponent)
                                                    .Then(() => _connectionGroups = connectionGroups)
                                                    .Then(ContinueSaga),
                                                _ => SagaFailure()))),
                                    ImmutableCollectionsMarshal.AsImmutableArray(tuple.Item2.GetFileNames().ToArray()),
                                    UniformResourceName.Urn.FromNss(tuple.Item1.EditorPluginName),
                                    _componentUId,
                                    Translator.ToDeviceTargetComponent(tuple.Item1, deviceTarget))))));

    /// <summary>
    /// Registers the event handlers on _domainHandlers, then sends UpdateProject to the project
    /// repository. Its first callback requires a loaded project (otherwise
    /// InvalidOperationException) and runs ExecuteAddComponentCommand on it. The second continues
    /// the saga, and the third fails it. Non-transactional handlers exist only for the Modbus
    /// slave, TCP master and serial master events; they start child orchestrators. The
    /// transactional ones record editor info and publish ComponentOpenedEvent; the multiple-UART
    /// handler hands its event to the communications orchestrator.
    /// </summary>
    private Task AddComponentToProject() =>
        _domainHandlers
            .RegisterHandler(HandleModBusSlaveAdded())
            .AddTransactionalHandler(HandleModbusSlaveAddedAsTransactional(), _domainHandlers)
            .AddHandler(HandleTcpMasterAdded(), _domainHandlers)
            .AddTransactionalHandler(HandleTcpMasterAddedAsTransactional(), _domainHandlers)
            .AddHandler(HandleSerialMasterAdded(), _domainHandlers)
            .AddTransactionalHandler(HandleSerialMasterAddedAsTransactional(), _domainHandlers)
            .AddTransactionalHandler(HandleTcpSlaveAddedAsTransactional(), _domainHandlers)
            .AddTransactionalHandler(HandleModbusTcpServerAddedAsTransactional(), _domainHandlers)
            .AddTransactionalHandler(HandleModbusUartAddedAsTransactional(), _domainHandlers)
            .AddTransactionalHandler(HandleSerialSlaveAddedAsTransactional(), _domainHandlers)
            .AddTransactionalHandler(HandleSerialUartAddedAsTransactional(), _domainHandlers)
            .AddTransactionalHandler(HandleMultipleUartUsageDetected(), _domainHandlers)
            .AsTask()
            .Then(handler => _projectRepo.Send(
                new UpdateProject(
                    opt => opt.ThrowIfNone<InvalidOperationException>().Tap(ExecuteAddComponentCommand),
                    _ => ContinueSaga(),
                    SagaFailure,
                    handler)));

    /// <summary>
    /// Sends VerifyComponentCommand for this component to the plug-in that a step-two handler
    /// recorded in _openedComponentInfo. Whatever the verification result, the one-shot reply
    /// simply continues the saga, so a failed verification does not fail the saga here.
    /// </summary>
    private Task VerifyComponent() =>
        Some<Func<VerifyComponentResult, Task>>(_ => ContinueSaga())
            .Map(_returnAddress.CreateSingleMessageChannel)
            .Map(channel => _returnAddress.CreateHeader(channel))
            .Tap(header =>
                _messageBus.Send(
                    new VerifyComponentCommand(
                        header,
                        _componentUId,
                        Volatile.Read(ref _openedComponentInfo)!.PluginUrn)))
            .Ignore();
    
    /// <summary>
    /// Counts this component as opened on the shared trigger.
    /// </summary>
    protected override Task OnSagaCompleted() =>
        _trigger.Signal();

    /// <summary>
    /// Runs when the saga fails. It marks the component unavailable with the localized tooltip
    /// title and message, then completes the failure only after that send finishes. The shared
    /// trigger takes its error path, since the children of this component will never open.
    /// </summary>
    protected override Task OnSagaFailed() =>
        _messageBus
            .Send(
                new MarkComponentAsUnavailableCommand(
                    _componentUId,
                    Properties.Resources.UnavailableComponentToolTipMessage,
                    Properties.Resources.UnavailableComponentToolTipTitle))
            .Then(CompleteSagaFailure)
            .Then(_trigger.SignalError);
    
    /// <summary>
    /// Turns each saved name into a path under the project's path. Path.Combine joins relative
    /// names, for example "comp.xml" with "Proj" gives "Proj" plus separator plus "comp.xml". A
    /// rooted name is returned unchanged.
    /// </summary>
    private static Func<string, string> GetAbsolutePath(SingleFileName projectFileName)
    {
        var projectPath = projectFileName.GetFilePath();
        
        return fileName => Path.Combine(projectPath, fileName);
    }

    /// <summary>
    /// Looks the component up by the saved TargetComponentId within the given device target. A
    /// missing component throws InvalidOperationException with the formatted
    /// TargetComponentNotFound text. This exception fails the first step before any message is
    /// sent. Every saved file name is made absolute and passed to ComponentFileNames.ByCondition,
    /// with the file system's ExistFile as the condition.
    /// </summary>
    private Task<(DeviceTarget.Component Component, ComponentFileNames fileNames)> GetComponent(
        DeserializedProjectComponentData data,
        string deviceTargetUId,
        Func<string, string> getAbsolutePath) =>
        _deviceTargetRepo
            .Ask<Option<DeviceTarget.Component>>(new LoadComponentById(data.TargetComponentId, deviceTargetUId))
            .Match(
                component => (Component: component, ComponentFileNames.ByCondition(
                    data.FileNames.Select(getAbsolutePath),
                    _fileSystemManager.ExistFile)),
                () => throw new InvalidOperationException(
                    string.Format(Properties.Resources.TargetComponentNotFound, data.TargetComponentId)));

  /// <summary>
  /// Stores the event's editor info and inspects the previous value. A non-null value throws
  /// InvalidOperationException, because a component was already opened. A null value publishes
  /// ComponentOpenedEvent for a TCP server built from the event's id, name, display name and plugin
  /// URN.
  /// </summary>
  private Func<DomainEvents.ModbusSlave.TcpServerAdded, Task> HandleModbusTcpServerAddedAsTransactional() =>
        ev =>
            Interlocked.Exchange(ref _openedComponentInfo, ev.Content)
                .AsOption()
                .Match(
                    _ => throw new InvalidOperationException(), 
                    () => 
                        _messageBus.Send(
                            new ComponentOpenedEvent(
                                new ProjectTree.Messages.TcpServerComponent(
                                    ev.UniqueId,
                                    ev.Name,
                                    ev.Content!.DisplayName,
                                    ev.Content.PluginUrn))));

    /// <summary>
    /// Same single-assignment rule as the TCP server handler, but it publishes a UART component
    /// opened under a Modbus slave.
    /// </summary>
    private Func<DomainEvents.ModbusSlave.UartAdded, Task> HandleModbusUartAddedAsTransactional() =>
        ev =>
            Interlocked.Exchange(ref _openedComponentInfo, ev.Content)
                .AsOption()
                .Match(
                    _ => throw new InvalidOperationException(), 
                    () => 
                        _messageBus.Send(
                            new ComponentOpenedEvent(
                                new ProjectTree.Messages.UartComponent(
                                    ev.UniqueId,
                                    ev.Name, 
                                    ev.Content!.DisplayName,
                                    ev.Content.PluginUrn))));

    /// <summary>
    /// Same single-assignment rule; it publishes a slave device component added under a Modbus TCP
    /// master.
    /// </summary>
    private Func<DomainEvents.ModbusMaster.Tcp.SlaveAdded, Task> HandleTcpSlaveAddedAsTransactional() =>
        ev => 
            Interlocked.Exchange(ref _openedComponentInfo, ev.Content)
                .AsOption()
                .Match(
                    _ => throw new InvalidOperationException(), 
                    () => 
                        _messageBus.Send(
                            new ComponentOpenedEvent(
                                new ProjectTree.Messages.ModbusMaster.SlaveDeviceComponent(
                                    ev.UniqueId,
                                    ev.Name,
                                    ev.Content!.DisplayName,
                                    ev.Content.PluginUrn))));

    /// <summary>
    /// Takes the editor info from the serial slave itself rather than from a Content field. It
    /// publishes the slave snapshot through Translator.To after casting it to
    /// NewProjectComponentSnapshot.
    /// </summary>
    private Func<DomainEvents.ModbusMaster.Serial.SlaveAdded, Task> HandleSerialSlaveAddedAsTransactional() =>
        ev => 
            Interlocked.Exchange(ref _openedComponentInfo, ev.SerialSlave.EditorInfo)
                .AsOption()
                .Match(
                    _ => throw new InvalidOperationException(), 
                    () => _messageBus.Send(new ComponentOpenedEvent(Translator.To((NewProjectComponentSnapshot)ev.SerialSlave))));

    /// <summary>
    /// Mirrors the serial slave handler for a UART added under a serial master, using the UART's
    /// own editor info and snapshot.
    /// </summary>
    private Func<DomainEvents.ModbusMaster.Serial.UartAdded, Task> HandleSerialUartAddedAsTransactional() =>
        ev => 
            Interlocked.Exchange(ref _openedComponentInfo, ev.Uart.EditorInfo)
                .AsOption()
                .Match(
                    _ => throw new InvalidOperationException(), 
                    () => _messageBus.Send(new ComponentOpenedEvent(Translator.To((NewProjectComponentSnapshot)ev.Uart))));

    /// <summary>
    /// A UART used by more than one component is reported to the communications orchestrator,
    /// which publishes all such reports together once every component is open.
    /// </summary>
    private Func<MultipleUartUsageDetected, Task> HandleMultipleUartUsageDetected() =>
        ev => _communicationsOrchestrator.Send(ev);

    /// <summary>
    /// Once the Modbus slave is added, its children are started with the new slave's id as their
    /// parent.
    /// </summary>
    private Func<DomainEvents.ModbusSlave.SlaveAdded, Task> HandleModBusSlaveAdded() =>
        ev => StartOrchestartorsByChildren(ev.UniqueId);

    /// <summary>
    /// Besides the single-assignment rule, it translates each connectable component of the added
    /// slave into the opened event, so the tree learns which components may be attached.
    /// </summary>
    private Func<DomainEvents.ModbusSlave.SlaveAdded, Task> HandleModbusSlaveAddedAsTransactional() =>
        ev =>
            Interlocked.Exchange(ref _openedComponentInfo, ev.Content)
                .AsOption()
                .Match(
                    _ => throw new InvalidOperationException(), 
                    () =>
                        _messageBus.Send(
                            new ComponentOpenedEvent(
                                new ProjectTree.Messages.ModbusSlaveComponent(
                                    ev.UniqueId,
                                    ev.Name,
                                    ev.Content!.DisplayName,
                                    ev.Content.PluginUrn,
                                    ImmutableCollectionsMarshal.AsImmutableArray(ev.ConnectableComponents
                                        .Select(Translator.To)
                                        .ToArray())))));
    
    /// <summary>
    /// Starts the children of a TCP master under the new master's id, as the slave handler does.
    /// </summary>
    private Func<DomainEvents.ModbusMaster.Tcp.MasterAdded, Task> HandleTcpMasterAdded() =>
        ev => StartOrchestartorsByChildren(ev.UniqueId);

    /// <summary>
    /// Publishes the TCP master with its translated connectable components, after the same check
    /// that no component was opened before.
    /// </summary>
    private Func<DomainEvents.ModbusMaster.Tcp.MasterAdded, Task> HandleTcpMasterAddedAsTransactional() =>
        ev =>
            Interlocked.Exchange(ref _openedComponentInfo, ev.Content)
                .AsOption()
                .Match(
                    _ => throw new InvalidOperationException(), 
                    () => 
                        _messageBus.Send(
                            new ComponentOpenedEvent(
                                new ProjectTree.Messages.ModbusMaster.TcpMasterComponent(
                                    ev.UniqueId,
                                    ev.Name,
                                    ev.Content!.DisplayName,
                                    ev.Content.PluginUrn,
                                    ImmutableCollectionsMarshal.AsImmutableArray(ev.ConnectableComponents
                                        .Select(Translator.To)
                                        .ToArray())))));

    /// <summary>
    /// Starts the children of a serial master under the new master's id.
    /// </summary>
    private Func<DomainEvents.ModbusMaster.Serial.MasterAdded, Task> HandleSerialMasterAdded() =>
        ev => StartOrchestartorsByChildren(ev.UniqueId);

    /// <summary>
    /// Publishes the serial master with its translated connectable components, under the same
    /// single-assignment rule.
    /// </summary>
    private Func<DomainEvents.ModbusMaster.Serial.MasterAdded, Task> HandleSerialMasterAddedAsTransactional() =>
        ev =>
            Interlocked.Exchange(ref _openedComponentInfo, ev.Content)
                .AsOption()
                .Match(
                    _ => throw new InvalidOperationException(), 
                    () =>
                        _messageBus.Send(
                            new ComponentOpenedEvent(
                                new ProjectTree.Messages.ModbusMaster.SerialMasterComponent(
                                    ev.UniqueId,
                                    ev.Name,
                                    ev.Content!.DisplayName,
                                    ev.Content.PluginUrn,
                                    ImmutableCollectionsMarshal.AsImmutableArray(ev.ConnectableComponents
                                        .Select(Translator.To)
                                        .ToArray())))));

    /// <summary>
    /// Combines the target component, file names and device target, all set in the first step. A
    /// TCP master must have exactly one connector: SingleOrDefault throws for two or more, and zero
    /// gives None, which ThrowIfNone turns into InvalidOperationException. The port is created from
    /// that connector. Connectable components are found by its connector id, which must not be
    /// null, and each is tagged with the port's connections group and max count.
    /// </summary>
    private ModbusMasterTcp.MasterComponent CreateModbusMaster(Guid uniqueId) =>
        _targetComponent
            .Bind(targetComponent =>
                _fileNames
                    .Bind(fileNames =>
                        _deviceTarget
                            .Bind(deviceTarget =>
                                targetComponent.Connectors.SingleOrDefault().AsOption()
                                    .ThrowIfNone<InvalidOperationException>()
                                    .Map(connector =>
                                        (connector,
                                            ProjectComponentPort: new ProjectComponentPort(
                                                _createPortService.CreateByConnector<NewProjectComponent, NewProjectComponentSnapshot>(connector, deviceTarget))))
                                    .Map(tuple =>
                                        new ModbusMasterTcp.MasterComponent(
                                            uniqueId,
                                            new ComponentEditorInfo(UniformResourceName.Urn.FromNss(targetComponent.EditorPluginName), targetComponent.GetDisplayName()),
                                            fileNames.ComponentName,
                                            targetComponent.Id,
                                            fileNames,
                                            tuple.ProjectComponentPort,
                                            FList.CreateRange<ConnectableComponent>(deviceTarget
                                                .FindConnectableComponentsBy(tuple.connector.ConnectorId ?? throw new InvalidOperationException())
                                                .Select(c =>
                                                    ConnectableComponent.From(c, tuple.ProjectComponentPort.GetConnectionsGroup(), tuple.ProjectComponentPort.GetMaxCount())).ToArray()))))))
            .Unwrap();

    /// <summary>
    /// Unlike the TCP master, the slave's port and connectable components depend on the device
    /// modification name taken from the project. They do not depend on a connector.
    /// </summary>
    private Project.ModbusSlave.SlaveComponent CreateModbusSlave(
        Guid uniqueId,
        DeviceTarget.DeviceTarget deviceTarget,
        DeviceTarget.Component targetComponent,
        ComponentFileNames fileNames,
        string modificationName)
    {
        // One port is shared by the slave and every connectable component, so all of them carry
        // the same connections group and max count.
        var port = new ProjectComponentPort(_createPortService.CreatePortBy<NewProjectComponent, NewProjectComponentSnapshot>(modificationName, deviceTarget, targetComponent));

        return new Project.ModbusSlave.SlaveComponent(
            uniqueId,
            new ComponentEditorInfo(UniformResourceName.Urn.FromNss(targetComponent.EditorPluginName), targetComponent.GetDisplayName()),
            fileNames.ComponentName,
            targetComponent.Id,
            fileNames,
            port,
            FList.CreateRange<ConnectableComponent>(deviceTarget
                .FindConnectableComponentsBy(modificationName, targetComponent)
                .Select(c => ConnectableComponent.From(c,port.GetConnectionsGroup(), port.GetMaxCount())).ToArray()));
    }

    /// <summary>
    /// A TCP slave has no port. It needs only the target component and file names, and missing file
    /// names throw InvalidOperationException.
    /// </summary>
    private ModbusMasterTcp.SlaveComponent CreateTcpSlave(Guid componentUId) =>
        _targetComponent
            .Bind(targetComponent =>
                _fileNames
                    .ThrowIfNone<InvalidOperationException>()
                    .Map(fileNames =>
                        new ModbusMasterTcp.SlaveComponent(
                            componentUId,
                            new ComponentEditorInfo(UniformResourceName.Urn.FromNss(targetComponent.EditorPluginName), targetComponent.GetDisplayName()),
                            fileNames.ComponentName,
                            targetComponent.Id,
                            fileNames)))
            .Unwrap();

    /// <summary>
    /// Interfaces under a Modbus slave carry no port or connectable components, only editor info,
    /// name, target id and files.
    /// </summary>
    private static Project.ModbusSlave.TcpServerInterface CreateTcpServer(
        Guid componentUId,
        DeviceTarget.Component targetComponent,
        ComponentFileNames fileNames) =>
        new(
            componentUId,
            new ComponentEditorInfo(UniformResourceName.Urn.FromNss(targetComponent.EditorPluginName), targetComponent.GetDisplayName()),
            fileNames.ComponentName,
            targetComponent.Id,
            fileNames);
    
    /// <summary>
    /// Built the same way as the TCP server interface, from the target component and file names
    /// alone.
    /// </summary>
    private static Project.ModbusSlave.UartInterface CreateUartInterface(
        Guid componentUId,
        DeviceTarget.Component targetComponent,
        ComponentFileNames fileNames) =>
        new(
            componentUId,
            new ComponentEditorInfo(UniformResourceName.Urn.FromNss(targetComponent.EditorPluginName), targetComponent.GetDisplayName()),
            fileNames.ComponentName,
            targetComponent.Id,
            fileNames);
    
    /// <summary>
    /// Builds one port per connector of the target component. For a connector whose id is among the
    /// modification's connector ids, components are found by modification name and target
    /// component; any other connector falls back to a lookup by its own id. For example, with
    /// connectors A and B and modification ids {A}, A uses the modification lookup and B uses
    /// FindConnectableComponentsBy(B). All components are then flattened, and each keeps its own
    /// port's connections group and max count.
    /// </summary>
    private Project.ModbusMaster.Serial.MasterComponent CreateSerialMasterComponent(
        Guid uniqueId,
        DeviceTarget.DeviceTarget deviceTarget,
        DeviceTarget.Component targetComponent,
        ComponentFileNames fileNames,
        string modificationName) =>
        Some(deviceTarget.GetConnectorIdsBy(modificationName))
            .Map(connectorIds =>
                targetComponent.Connectors
                    .Select(connector => (
                        Port: new ProjectComponentPort(_createPortService.CreateByConnector<NewProjectComponent, NewProjectComponentSnapshot>(connector, deviceTarget)),
                        Components: connectorIds.Contains(connector.ConnectorId)
                            ? deviceTarget.FindConnectableComponentsBy(modificationName, targetComponent)
                            : deviceTarget.FindConnectableComponentsBy(connector.ConnectorId)
                    ))
                    .ToFList())
            .Map(portsWithConnectableComponents =>
                new Project.ModbusMaster.Serial.MasterComponent(
                    uniqueId,
                    new ComponentEditorInfo(UniformResourceName.Urn.FromNss(targetComponent.EditorPluginName), targetComponent.GetDisplayName()),
                    fileNames.ComponentName,
                    targetComponent.Id,
                    fileNames,
                    portsWithConnectableComponents.Select(x => x.Port),
                    FList.CreateRange<ConnectableComponent>(portsWithConnectableComponents
                        .SelectMany(x =>
                            x.Components
                                .Select(c => ConnectableComponent.From(c, x.Port.GetConnectionsGroup(), x.Port.GetMaxCount()))).ToArray())))
            .Unwrap();

    /// <summary>
    /// A serial slave gets no port here. Its connection groups travel separately in the AddSlave
    /// command.
    /// </summary>
    private static Project.ModbusMaster.Serial.SlaveComponent CreateSerialSlaveComponent(
        Guid componentUId,
        DeviceTarget.Component targetComponent,
        ComponentFileNames fileNames) =>
        new(
            componentUId,
            new ComponentEditorInfo(UniformResourceName.Urn.FromNss(targetComponent.EditorPluginName), targetComponent.GetDisplayName()),
            fileNames.ComponentName,
            targetComponent.Id,
            fileNames);
    
    /// <summary>
    /// Like the serial slave, the UART interface takes its connection groups from the add command,
    /// not from this object.
    /// </summary>
    private static Project.ModbusMaster.Serial.UartInterface CreateSerialUartInterface(
        Guid componentUId,
        DeviceTarget.Component targetComponent,
        ComponentFileNames fileNames) =>
        new(
            componentUId,
            new ComponentEditorInfo(UniformResourceName.Urn.FromNss(targetComponent.EditorPluginName), targetComponent.GetDisplayName()),
            fileNames.ComponentName,
            targetComponent.Id,
            fileNames);
    
    /// <summary>
    /// Creates one orchestrator per deserialized child, each with a fresh Guid and the given parent
    /// id, sharing this saga's device, trigger and communications orchestrator. All of them are
    /// started at once, and the task completes when every Start task completes. With no children,
    /// Task.WhenAll completes immediately.
    /// </summary>
    private Task StartOrchestartorsByChildren(Guid parentComponentUId) =>
        Task.WhenAll(
        _deserializedData.Children.Select(child =>
            _componentOrchestratorFactory.Create(
                child,
                _deviceTargetUId,
                _projectFileName,
                Guid.NewGuid(),
                parentComponentUId,
                _deviceUId,
                _trigger,
                _communicationsOrchestrator).Start()));

    /// <summary>
    /// Chooses the add command by the runtime type of the plug-in's component, reusing that
    /// component's UniqueId. The Modbus slave and serial master cases ask the project for the
    /// device modification id, and the child cases pass _parentComponentUId. An unknown type throws
    /// NotSupportedException while the command is being built, before Task.FromResult runs, so the
    /// exception leaves this method directly. Otherwise the command is executed on the project
    /// passed in by UpdateProject.
    /// </summary>
    private Task ExecuteAddComponentCommand(Project.Project project) =>
        Task.FromResult<AggregateCommand>(_projectComponent.Unwrap() switch
        {
            PluginsBridge.Messages.ModbusMaster.Tcp.MasterComponent component
                => new ProjectTree.Application.Domain.Project.Commands.ModbusMaster.Tcp.AddMaster(_deviceUId, CreateModbusMaster(component.UniqueId)),
            ModbusSlaveComponent component
                => new ProjectTree.Application.Domain.Project.Commands.ModbusSlave.AddSlave(
                    _deviceUId,
                    CreateModbusSlave(
                        component.UniqueId,
                        _deviceTarget.Unwrap(),
                        _targetComponent.Unwrap(),
                        _fileNames.Unwrap(),
                        project.GetDeviceModificationIdBy(_deviceUId))),
            PluginsBridge.Messages.ModbusMaster.Tcp.SlaveComponent component 
                => new ProjectTree.Application.Domain.Project.Commands.ModbusMaster.Tcp.AddSlave(
                    _deviceUId,
                    CreateTcpSlave(component.UniqueId), _parentComponentUId),
            TcpServerComponent component => new AddTcpServer(
                CreateTcpServer(component.UniqueId, _targetComponent.Unwrap(), _fileNames.Unwrap()),
                _deviceUId,
                _parentComponentUId),
            UartComponent component => new AddUartInterface(
                CreateUartInterface(component.UniqueId, _targetComponent.Unwrap(), _fileNames.Unwrap()),
                _deviceUId,
                _parentComponentUId),
            PluginsBridge.Messages.ModbusMaster.Serial.MasterComponent component 
                => new ProjectTree.Application.Domain.Project.Commands.ModbusMaster.Serial.AddMaster(_deviceUId, 
                    CreateSerialMasterComponent(
                        component.UniqueId,
                        _deviceTarget.Unwrap(),
                        _targetComponent.Unwrap(),
                        _fileNames.Unwrap(),
                        project.GetDeviceModificationIdBy(_deviceUId))),
            PluginsBridge.Messages.ModbusMaster.Serial.SlaveComponent component => new ProjectTree.Application.Domain.Project.Commands.ModbusMaster.Serial.AddSlave(
                _deviceUId,
                CreateSerialSlaveComponent(component.UniqueId, _targetComponent.Unwrap(), _fileNames.Unwrap()),
                _parentComponentUId,
                FList.CreateRange<string>(_connectionGroups.Unwrap().AsSpan().ToArray())),
            PluginsBridge.Messages.ModbusMaster.Serial.UartComponent component => new ProjectTree.Application.Domain.Project.Commands.ModbusMaster.Serial.AddUart(
                _deviceUId,
                CreateSerialUartInterface(component.UniqueId, _targetComponent.Unwrap(), _fileNames.Unwrap()),
                _parentComponentUId,
                FList.CreateRange<string>(_connectionGroups.Unwrap().AsSpan().ToArray())),
            _ => throw new NotSupportedException()
        })
        .Then( command => project.Execute(command));
}
