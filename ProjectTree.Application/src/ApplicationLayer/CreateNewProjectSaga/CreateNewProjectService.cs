/*
 * Creates a new project as a chain of saga steps. It loads the device target and derives from it
 * every component the project needs, then asks two plugins to create the device and connection
 * settings components. Next it builds and stores the project, has a plugin create the task
 * manager, serializes a snapshot, sets up source folders and finally initializes the library
 * manager. Steps hand data to each other through the Option fields, so each Unwrap relies on an
 * earlier step having filled that field. The outcome goes back on the context's return channel,
 * after which the message header is completed.
 */
using System.Collections.Immutable;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using FunctionalProgramming;
using MessageBus;
using MessageBus.MessageHeaders;
using JalmenexAlta.Messages.Commands;
using JalmenexAlta.Messages.Events;
using ExtensionsBridge.Messages.Commands;
using ProjectBuilding.Messages.CommandResults;
using ProjectBuilding.Messages.Commands;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.Project.Commands;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Messages.DeviceTargetRepository;
using ProjectTree.Application.Messages.ProjectRepository;
using ProjectTree.Application.Messages.ProjectSerializer;
using ProjectTree.Application.Properties;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Events;
using PluginsBridge.Messages;
using PluginsBridge.Messages.Commands;
using PluginsBridge.Messages.CommandResults;
using ConnectableComponent = ProjectTree.Application.Domain.Project.ConnectableComponent;
using Metadata = ProjectTree.Application.Domain.DeviceTarget.Metadata;

namespace ProjectTree.Application.ApplicationLayer.CreateNewProjectSaga;

/// <summary>
/// Each instance serves one request described by its context, since everything it gathers is kept
/// in instance fields.
/// </summary>
internal class CreateNewProjectService : Orchestrator
{
    private readonly IRepositoryAgent<Project> _projectRepository;
    private readonly IMessageBus _messageBus;
    private readonly IRepositoryAgent<Domain.DeviceTarget.DeviceTarget> _deviceTargetRepository;
    private readonly IDomainHandlers _domainHandlers;
    private readonly IReturnAddress _returnAddress;
    private readonly CreatePouComponentService _createPouComponentService;
    private readonly CreateTaskManagerComponentService _createTaskManagerComponentService;
    /// <summary>
    /// Injected as the serializer agent; SerializeProject sends it the Serialize message.
    /// </summary>
    private readonly IAgent _serializer;
    private readonly ICreatePortService _createPortService;
    /// <summary>
    /// Receives Initialize and then UpdateSourceDirectories in InitializeFort.
    /// </summary>
    private readonly IAgent<IFortProxyMessage> _fortDispatcher;
    private readonly CreateNewProjectContext _context;
    /// <summary>
    /// Set together with _settingsTargetComponentId in LoadTarget, from the target component
    /// matching the requested modification.
    /// </summary>
    private Option<TargetComponent> _deviceTargetComponent;
    private Option<string> _settingsTargetComponentId;
    private readonly string _projectDirectory;
    /// <summary>
    /// Holds a single file name built in LoadTarget. The connection settings plugin receives it,
    /// and the project's connection settings component stores it.
    /// </summary>
    private Option<FList<string>> _connectionSettingsFileNames;
    /// <summary>
    /// Filled only from the device plugin's success reply; CreateNewProject and InitializeFort both
    /// depend on it.
    /// </summary>
    private Option<FList<string>> _deviceFileNames;
    private Option<Metadata> _targetMetaData;
    private Option<Domain.DeviceTarget.DeviceVisualConnector> _deviceVisualConnector;
    private Option<string> _modificationDisplayName;
    private Option<PouComponent> _pouComponent;
    private Option<TaskManagerComponent> _taskManager;
    private Option<Domain.DeviceTarget.CommunicationVisualConnector> _communicationVisualConnector;
    private Option<ProjectComponentPort> _communicationPort;
    private Option<FList<ConnectableComponent>> _communicationConnectableComponents;
    /// <summary>
    /// Set in the repository callback once the project is stored; SerializeProject writes this
    /// snapshot.
    /// </summary>
    private Option<ProjectSnapshot> _createdProjectSnapshot;

    public CreateNewProjectService(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IRepositoryAgent<Project> projectRepo,
        IRepositoryAgent<Domain.DeviceTarget.DeviceTarget> deviceTargetRepository,
        IMessageBus messageBus,
        IDomainHandlers domainHandlers,
        [InjectAgent(InjectingAgentType.Serializer)]
        IAgent serializer,
        IReturnAddress returnAddress,
        CreatePouComponentService createPouComponentService,
        CreateTaskManagerComponentService createTaskManagerComponentService,
        ICreatePortService createPortService,
        IAgent<IFortProxyMessage> fortDispatcher,
        CreateNewProjectContext context) : base(errorHandler, logAgent)
    {
        _projectRepository = projectRepo;
        _messageBus = messageBus;
        _deviceTargetRepository = deviceTargetRepository;
        _domainHandlers = domainHandlers;
        _returnAddress = returnAddress;
        _createPouComponentService = createPouComponentService;
        _createTaskManagerComponentService = createTaskManagerComponentService;
        _serializer = serializer;
        _createPortService = createPortService;
        _fortDispatcher = fortDispatcher;
        _context = context;
        // The project directory is the folder of the project file, so /work/demo/demo.proj gives
        // /work/demo. A path with no folder part makes GetDirectoryName return null, which throws
        // here.
        _projectDirectory = Path.GetDirectoryName(_context.ProjectFileName) ?? throw new InvalidOperationException();

        // Steps are registered in the order their data flows. LoadTarget fills the fields the
        // plugin and project steps read, and the snapshot from CreateNewProject feeds
        // SerializeProject.
        AddReadOnlyStep(nameof(LoadTarget), LoadTarget);
        AddPivotingStep(nameof(CreateDeviceComponentInPlugin), CreateDeviceComponentInPlugin, null);
        AddRepeatableStep(nameof(CreateNewProject), CreateNewProject);
        AddRepeatableStep(nameof(CreateTaskManagerInPlugin), CreateTaskManagerInPlugin);
        AddRepeatableStep(nameof(SerializeProject), SerializeProject);
        AddRepeatableStep(nameof(InitializeFort), InitializeFort);
        AddRepeatableStep(nameof(InitializeLibraryManager), InitializeLibraryManager);
    }

    /// <summary>
    /// Every outcome sends a CreateNewProjectResult on the return channel and completes the header
    /// only after that send.
    /// </summary>
    protected override Task OnSagaCompleted() =>
        _context.ReturnChannel.Send(new CreateNewProjectResult(IsFailure: false))
            .Then(() => _context.Header.Complete());

    protected override Task OnSagaFailed() =>
        _context.ReturnChannel.Send(new CreateNewProjectResult(IsFailure: true))
            .Then(() => _context.Header.Complete());

    /// <summary>
    /// A rejection, which InitializeLibraryManager raises on a Skip status, reports IsFailure
    /// false, just as completion does.
    /// </summary>
    protected override Task OnSagaRejected() =>
        _context.ReturnChannel.Send(new CreateNewProjectResult(IsFailure: false))
            .Then(() => _context.Header.Complete());

    /// <summary>
    /// Loads the target by its unique id and throws if none is found. It then derives every piece
    /// later steps need before continuing the saga.
    /// </summary>
    private Task LoadTarget() =>
        _deviceTargetRepository
            .Ask<Option<Domain.DeviceTarget.DeviceTarget>>(
                new LoadDeviceTargetByUniqueId(_context.DeviceTargetUId))
            .GetOrElse(() => throw new InvalidOperationException())
            .Peek(target =>
            {
                // The modification id selects the settings component; if none matches, ThrowIfNone
                // throws and loading stops.
                var settingsComponent = target.FindComponentIdByModification(_context.ModificationId);
                // The found id is stored and also used to fetch the component itself, which Unwrap
                // expects to exist, and is converted to the TargetComponent sent later to the
                // device plugin. The following Peeks require a device visual connector (null
                // throws) and build the one-element connection settings file list from the project
                // directory and the default device instance name.
                settingsComponent
                .ThrowIfNone<InvalidOperationException>()
                .Tap(settingsComponentId => _settingsTargetComponentId = settingsComponentId)
                .Tap(settingsComponentId => _deviceTargetComponent = Translator.ToDeviceTargetComponent(target.FindComponentById(settingsComponentId)
                    .Unwrap(), target));
            })
            .Peek(target => _deviceVisualConnector = target.FindVisualConnectorByType<Domain.DeviceTarget.DeviceVisualConnector>() ?? 
                throw new InvalidOperationException())
            .Peek(target => _connectionSettingsFileNames = FList.Empty.Add(PathExtensions.CreateConnectionSettingsFileName(_projectDirectory, Resources.DeviceComponentDefaultInstanceName)))
            .Peek(target => _targetMetaData = target.Metadata)
            .Peek(target => _modificationDisplayName = target.GetModificationDisplayNameBy(_context.ModificationId))
            .Peek(target => _pouComponent = _createPouComponentService.CreateByDeviceTarget(target, Guid.NewGuid()))
            .Peek(target => _taskManager = _createTaskManagerComponentService.CreateByDeviceTarget(target, _context.TaskManagerUid))
            .Peek(target =>
            {
                // A communication visual connector is mandatory; without one the load fails with
                // InvalidOperationException.
                target.FindVisualConnectorByType<Domain.DeviceTarget.CommunicationVisualConnector>()
                .AsOption()
                .ThrowIfNone<InvalidOperationException>()
                .Tap(connector => _communicationVisualConnector = connector)
                .Tap(connector =>
                {
                    // The port is created for the communication connector's id against this
                    // target, so the next Taps can record it and use its connection group and
                    // maximum count.
                    Option<ProjectComponentPort> maybePort = Prelude.Some(new ProjectComponentPort(
                        _createPortService.CreateByConnectorId<
                            NewProjectComponent,
                            NewProjectComponentSnapshot>(connector.ConnectorId, target)));

                    maybePort = maybePort.Tap(port => _communicationPort = port);
                    // Each component the target lists as connectable to this connector becomes a
                    // ConnectableComponent carrying the port's connection group and max count.
                    maybePort.Tap(port => _communicationConnectableComponents =
                        target.FindConnectableComponentsBy(connector.ConnectorId)
                            .Select(c =>
                                    ConnectableComponent.From(
                                        c,
                                        port.GetConnectionsGroup(),
                                        port.GetMaxCount()))
                            .ToFList());
                });
            })
            .Then(ContinueSaga);

    /// <summary>
    /// Sends both plugin commands at once. Both share a trigger built with count 2 and with
    /// ContinueSaga and SagaFailure as its outcomes. Each reply signals the trigger: success with
    /// Signal, failure with SignalError. The device reply stores its file names before signalling,
    /// so they are set before the trigger can be satisfied. The device command carries the
    /// TargetComponent from LoadTarget, and the connection settings command carries the file list.
    /// </summary>
    private Task CreateDeviceComponentInPlugin() =>
        Prelude.Some(Trigger.CreateByCount(2, ContinueSaga, SagaFailure))
            .Tap(trigger => Task.WhenAll(
                _messageBus.Send(new CreateComponentCommand(
                    _returnAddress.CreateHeader(_returnAddress.CreateSingleMessageChannel<CreateComponentResult>(result =>
                        result.Handle(
                            onSuccess: (_, fileNames, _) =>
                                Task.CompletedTask
                                    .Then(() => _deviceFileNames = fileNames.ToFList())
                                    .Then(trigger.Signal),
                            onFailure: _ => trigger.SignalError()))),
                    DeviceComponent.PluginUrn,
                    Resources.DeviceComponentDefaultInstanceName,
                    _context.DeviceUId,
                    _projectDirectory,
                    [_deviceTargetComponent.Unwrap()])), 
                _messageBus.Send(new CreateComponentByFileNamesCommand(
                    _returnAddress.CreateHeader(_returnAddress.CreateSingleMessageChannel<CreateComponentByFileNamesResult>(r =>
                        r.IsFailure ? trigger.SignalError() : trigger.Signal())),
                    DeviceComponent.ConnectionSettingsPluginUrn,
                    _context.ConnectionSettingsComponentUId,
                    [.. _connectionSettingsFileNames.Unwrap()]))));

    /// <summary>
    /// Builds the project from the target metadata, throwing if none was loaded; AltaIdeVersion
    /// fills two MetaData arguments. AddDevice, AddPou, AddTaskManager and AddCommunication then
    /// run in that order under the device id, using values collected earlier. The repository gets a
    /// callback that snapshots and continues, plus a handler chain. The ProjectCreated handler is
    /// registered first, and the device, POU, task manager and communications handlers are added as
    /// transactional handlers.
    /// </summary>
    private Task CreateNewProject() =>
        _targetMetaData
            .ThrowIfNone<InvalidOperationException>()
            .Map(metaData => new Project(
                _context.NewProjectUId,
                new MetaData(
                    new SingleFileName(_context.ProjectFileName),
                    [_context.DeviceTargetUId],
                    [metaData.Version],
                    _context.Authors,
                    _context.AltaIdeVersion,
                    _context.AltaIdeVersion),
                [metaData.TargetUniqueId]))
            .Tap(project => project.Execute(new AddDevice(new DeviceComponent(
                _context.DeviceUId,
                ComponentFileNames.From(_deviceFileNames.Unwrap()),
                Resources.DeviceComponentDefaultInstanceName,
                _modificationDisplayName.Unwrap(),
                new ConnectionSettingsComponent(_context.ConnectionSettingsComponentUId, "ConnectionSettings",
                    ComponentFileNames.From(_connectionSettingsFileNames.Unwrap())),
                _settingsTargetComponentId.Unwrap(),
                _context.ModificationId,
                _context.DeviceTargetUId,
                _deviceVisualConnector.Unwrap().DeviceConnectorId))))
            .Tap(project => project.Execute(new AddPou(_context.DeviceUId, _pouComponent.Unwrap())))
            .Tap(project => project.Execute(new AddTaskManager(_context.DeviceUId, _taskManager.Unwrap())))
            .Tap(project => project.Execute(new AddCommunication(
                _context.DeviceUId,
                new CommunicationsComponent(
                    Guid.NewGuid(),
                    Resources.CommunicationComponentInstanceName,
                    _communicationPort.Unwrap(),
                    _communicationVisualConnector.Unwrap().ConnectorId,
                    _communicationConnectableComponents.Unwrap()))))
            .Tap(project => _projectRepository.Send(new CreateProject(
                project, 
                _ => 
                Task.CompletedTask
                .Then(() => _createdProjectSnapshot = project.CreateSnapshot())
                .Then(ContinueSaga),
                _domainHandlers
                    .RegisterHandler(HandleProjectCreated())
                    .AddTransactionalHandler(HandleDeviceAdded(_context.DeviceUId, Resources.DeviceComponentDefaultInstanceName), _domainHandlers)
                    .AddTransactionalHandler(HandlePouAdded(), _domainHandlers)
                    .AddTransactionalHandler(HandleTaskManagerAdded(), _domainHandlers)
                    .AddTransactionalHandler(HandleCommunicationsAdded(), _domainHandlers))));

    /// <summary>
    /// Asks the task manager plugin to create its component with an empty directory and a
    /// TargetComponent with an empty id and no entries. On failure the component is marked
    /// unavailable on the bus, with the tooltip resources, before the saga fails.
    /// </summary>
    private Task CreateTaskManagerInPlugin() =>
        _messageBus.Send(new CreateComponentCommand(
            _returnAddress.CreateHeader(_returnAddress.CreateSingleMessageChannel<CreateComponentResult>(r =>
                r.Handle(
                    onSuccess: (_, _, _) => 
                        ContinueSaga(),
                    onFailure: componentUId => 
                        _messageBus.Send(new MarkComponentAsUnavailableCommand(
                            componentUId,
                            Resources.UnavailableComponentToolTipMessage,
                            Resources.UnavailableComponentToolTipTitle))
                        .Then(SagaFailure)))),
            TaskManagerComponent.PluginUrn,
            Resources.TaskManagerComponentInstanceName,
            _context.TaskManagerUid,
            string.Empty,
            [new TargetComponent(string.Empty, [])]));

    /// <summary>
    /// Serializes the snapshot saved by CreateNewProject. A ProjectSavedEvent is published before
    /// the saga continues, and a serializer failure fails the saga.
    /// </summary>
    private Task SerializeProject() =>
        _serializer.Send(new Serialize(
            _createdProjectSnapshot.Unwrap(),
            _ => _messageBus.Send(new ProjectSavedEvent())
                .Then(ContinueSaga),
            SagaFailure));

    /// <summary>
    /// Collects source folders from the device file names plus the communication connector's core
    /// file path, when present. Each path is reduced to its folder relative to the project
    /// directory, and duplicates are removed. For project /w/p with files /w/p/dev/a.xml,
    /// /w/p/dev/b.xml and /w/p/comm/c.st, this yields dev and comm. UpdateSourceDirectories is sent
    /// only from Initialize's success callback. A file name with no folder part throws.
    /// </summary>
    private Task InitializeFort() =>
        _deviceFileNames.Bind(list => _communicationVisualConnector
            .Where(connector => connector.CoreFilePath is not null)
            .Map(connector => list.Add(Path.Combine(_projectDirectory, connector.CoreFilePath)))
            .Or(() => list))
        .Map(list => list.Select(fileName => Path.GetRelativePath(_projectDirectory, Path.GetDirectoryName(fileName) ?? throw new InvalidOperationException())).Distinct())
        .Tap(directoryPaths => _fortDispatcher.Send(
            new Initialize(
                _projectDirectory, 
                _context.Authors,
                onInitialized: () => _fortDispatcher.Send(
                    new UpdateSourceDirectories(
                        [.. directoryPaths],
                        _projectDirectory,
                        onSuccess: _ => ContinueSaga(),
                        onFailure: SagaFailure)))));

    /// <summary>
    /// Asks the library manager to initialize in the project directory; the reply arrives on a
    /// single-message channel.
    /// </summary>
    private Task InitializeLibraryManager() =>
        _messageBus.Send(new InitializeLibraryManagerCommand(
            _returnAddress.CreateSingleMessageChannel<ExtensionsBridge.Messages.CommandResults.InitializeLibraryManagerResult>(r =>
            {
                // Success continues the saga, Failure fails it, and Skip rejects it with a
                // message. Any other status throws ArgumentOutOfRangeException.
                return r.Status switch
                {
                    ExtensionsBridge.Messages.CommandResultStatus.Success => ContinueSaga(),
                    ExtensionsBridge.Messages.CommandResultStatus.Failure => SagaFailure(),
                    ExtensionsBridge.Messages.CommandResultStatus.Skip => RejectSaga("Initialize library manager failed"),
                    _ => throw new ArgumentOutOfRangeException(nameof(r)),
                };
            }),
            _projectDirectory));

    /// <summary>
    /// Republishes an added communications component as a bus event, translating each connectable
    /// component with Translator.To.
    /// </summary>
    private Func<CommunicationsAdded, Task> HandleCommunicationsAdded() => 
        ev => _messageBus.Send(new ComponentAddedEvent(new ProjectTree.Messages.CommunicationsComponent(
                ev.ComponentUId,
                ev.InstanceName,
                ev.DeviceUId,
                [.. ev.ConnectableComponents.Select(Translator.To)])));
    
    /// <summary>
    /// The device id and name come from the values captured when the handler was built. The display
    /// name and connection settings id come from the event.
    /// </summary>
    private Func<DeviceAdded, Task> HandleDeviceAdded(Guid deviceUId, string name) => ev =>
        _messageBus.Send(new DeviceAddedEvent(
                deviceUId,
                name,
                ev.Device.Content.DisplayName,
                DeviceComponent.PluginUrn,
                DeviceComponent.ConnectionSettingsPluginUrn,
                ev.Device.ConnectionSettings.UniqueId));

    /// <summary>
    /// Publishes ProjectCreatedEvent with a one-element target id list.
    /// </summary>
    private Func<ProjectCreated, Task> HandleProjectCreated() => ev =>
        _messageBus.Send(new ProjectCreatedEvent(
                ev.ProjectUId,
                ev.FileName.Value,
                FList.Empty.Add(ev.ProjectDeviceTargetUId)));

    /// <summary>
    /// An event with no connectable components throws InvalidOperationException instead of
    /// publishing PouAddedEvent.
    /// </summary>
    private Func<PouAdded, Task> HandlePouAdded() => ev =>
        Prelude.Some(ev.ConnectableComponents)
            .Where(connectable => connectable.Any())
            .Match(
                connectable => _messageBus.Send(new PouAddedEvent(
                    ev.ComponentUId,
                    ev.DeviceUId,
                    ev.InstanceName,
                    [.. connectable.Select(Translator.To)])),
                () => throw new InvalidOperationException());

    /// <summary>
    /// Likewise, a task manager with no connectable tasks throws instead of publishing
    /// TaskManagerAddedEvent.
    /// </summary>
    public Func<TaskManagerAdded, Task> HandleTaskManagerAdded() => ev =>
        ev.ConnectableTasks.Any()
            ? _messageBus.Send(new TaskManagerAddedEvent(
                ev.UniqueId,
                ev.InstanceName,
                [.. ev.ConnectableTasks.Select(Translator.To)],
                TaskManagerComponent.PluginUrn,
                ev.DeviceUId))
            : throw new InvalidOperationException();
}
