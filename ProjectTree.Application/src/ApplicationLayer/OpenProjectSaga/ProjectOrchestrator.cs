/*
 * Runs the open-project saga as a series of steps, keeping progress in Option fields between
 * messages. DeserializeProject asks the serializer to read the file. The DeserializeResult handler
 * then stores devices, ids, authors and versions, and CanOpenProject compares the stored last-edit
 * version with the running IDE. Building the project loads each device target, creates a Project,
 * and adds a device, POU, task manager and communications component per device. It also registers
 * domain-event handlers that start child orchestrators, whose completion reaches the saga trigger.
 * The trigger must exist before any DeviceAdded or AllCommunicationsOpenedFromFile handler runs,
 * because both unwrap it.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using ExtensionsBridge.Messages.Commands;
using FunctionalProgramming;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PouComponent = ProjectTree.Application.Domain.Project.PouComponent;
using Project = ProjectTree.Application.Domain.Project.Project;
using Commands = JalmenexAlta.Messages.Commands;
using Events = ProjectTree.Messages.Events;

namespace ProjectTree.Application.ApplicationLayer.OpenProjectSaga;

internal partial class ProjectOrchestrator : Orchestrator {
    private readonly IAgent<Exception> _errorHandler;
    private readonly IAgent _projectSerializer;
    private readonly MessageBus.IMessageBus _messageBus;
    private readonly MessageBus.IReturnAddress _returnAddress;
    private readonly ProjectContext _context;
    private readonly IRepositoryAgent<Domain.DeviceTarget.DeviceTarget> _deviceTargetRepo;
    private readonly IDomainHandlers _domainHandlers;
    private readonly IRepositoryAgent<Project> _projectRepo;
    private readonly IFileSystemManager _fileSystemManager;
    private readonly IAgent<ProjectTree.Application.Messages.IFortProxyMessage> _fortDispatcher;
    private readonly IConfiguratorDeviceOrchestratorFactory _configuratorDeviceOrchestratorFactory;
    private readonly IDeviceOrchestratorFactory _deviceOrchestratorFactory;
    private readonly Domain.CreatePouComponentService _createPouComponentService;
    private readonly IDomainEventHandler<Domain.Events.PouAdded> _pouAddedEventHandler;
    private readonly IPouComponentsOrchestratorFactory _pouComponentsOrchestratorFactory;
    private readonly Domain.CreateTaskManagerComponentService _createTaskManagerComponentService;
    private readonly Domain.ICreatePortService _createPortService;
    private readonly ITaskManagerOrchestratorFactory _taskManagerOrchestratorFactory;
    private readonly ICommunicationsOrchestratorFactory _communicationsOrchestratorFactory;
    /// <summary>
    /// Devices from the deserialize result. This stays None until the DeserializeResult handler
    /// runs, and IncludeLibraries unwraps it, so library inclusion is only valid after
    /// deserialization.
    /// </summary>
    private Option<FList<BoundaryObjects.DeserializedDeviceData>> _devices;
    /// <summary>
    /// Set by CreateSagaTrigger. HandleDeviceAdded and the AllCommunicationsOpenedFromFile handler
    /// unwrap it and throw while it is None, whereas AddConfiguratorDevices turns None into a
    /// failed result.
    /// </summary>
    private Option<Trigger<State>> _sagaTrigger;
    /// <summary>
    /// Project id and authors read from the file. BuildProject turns a None here into a failed
    /// result instead of throwing.
    /// </summary>
    private Option<Guid> _projectUId;
    private Option<string> _authors;
    /// <summary>
    /// Versions from the file. When the file has none, the deserialize handler replaces them with
    /// the running IDE version, so they are only None before that handler runs.
    /// </summary>
    private Option<Version> _loadedLastEditVersion;
    private Option<Version> _loadedCreateVersion;
    /// <summary>
    /// Header and text for the rejection dialog. CanOpenProject sets both before calling
    /// RejectSaga, and OnSagaRejected unwraps them, so rejecting from anywhere else would throw
    /// there.
    /// </summary>
    private Option<string> _rejectHeader;
    private Option<string> _rejectMessage;

    /// <summary>
    /// Receives the repositories, factories and domain services the saga needs. It registers the
    /// four steps and the message handlers the steps wait on.
    /// </summary>
    public ProjectOrchestrator(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent,
        IAgent projectSerializer,
        MessageBus.IMessageBus messageBus,
        MessageBus.IReturnAddress returnAddress,
        ProjectContext context,
        IRepositoryAgent<Domain.DeviceTarget.DeviceTarget> deviceTargetRepo,
        IDomainHandlers domainHandlers,
        IRepositoryAgent<Project> projectRepo,
        IFileSystemManager fileSystemManager,
        IAgent<ProjectTree.Application.Messages.IFortProxyMessage> fortDispatcher,
        IConfiguratorDeviceOrchestratorFactory configuratorDeviceOrchestratorFactory,
        IDeviceOrchestratorFactory deviceOrchestratorFactory,
        Domain.CreatePouComponentService createPouComponentService,
        IDomainEventHandler<Domain.Events.PouAdded> pouAddedEventHandler,
        IPouComponentsOrchestratorFactory pouComponentOrchestratorFactory,
        Domain.CreateTaskManagerComponentService createTaskManagerComponentService,
        Domain.ICreatePortService createPortService,
        ITaskManagerOrchestratorFactory taskManagerOrchestratorFactory,
        ICommunicationsOrchestratorFactory communicationsOrchestratorFactory)
        : base(errorHandler, logAgent) {
        _errorHandler = errorHandler;
        _projectSerializer = projectSerializer;
        _messageBus = messageBus;
        _returnAddress = returnAddress;
        _context = context;
        _deviceTargetRepo = deviceTargetRepo;
        _domainHandlers = domainHandlers;
        _projectRepo = projectRepo;
        _fileSystemManager = fileSystemManager;
        _fortDispatcher = fortDispatcher;
        _configuratorDeviceOrchestratorFactory = configuratorDeviceOrchestratorFactory;
        _deviceOrchestratorFactory = deviceOrchestratorFactory;
        _createPouComponentService = createPouComponentService;
        _pouAddedEventHandler = pouAddedEventHandler;
        _pouComponentsOrchestratorFactory = pouComponentOrchestratorFactory;
        _createTaskManagerComponentService = createTaskManagerComponentService;
        _createPortService = createPortService;
        _taskManagerOrchestratorFactory = taskManagerOrchestratorFactory;
        _communicationsOrchestratorFactory = communicationsOrchestratorFactory;
        // Steps are registered in saga order. CanOpenProject reads the last-edit version that the
        // deserialize reply stores and throws InvalidOperationException if it is still None, so it
        // must come after DeserializeProject.
        this.AddPivotingStep(nameof(DeserializeProject), DeserializeProject);
        this.AddReadOnlyStep(nameof(CanOpenProject), CanOpenProject);
        this.AddRepeatableStep(nameof(CreateProjectFromDeserializedData), CreateProjectFromDeserializedData);
        this.AddRepeatableStep(nameof(MarkComponentsWithIntersectingNames), MarkComponentsWithIntersectingNames);
        // Both serializer replies resolve the deserialize step: one continues the saga, the other
        // fails it. AllCommunicationsOpenedFromFile becomes a signal on the saga trigger.
        this.RegisterHandler<ProjectTree.Application.Messages.ProjectSerializer.DeserializeResult>(Handle);
        this.RegisterHandler<Messages.OpenProjectSaga.AllTasksOpenedFromFile>(Handle);
        this.RegisterHandler<Messages.OpenProjectSaga.AllCommunicationsOpenedFromFile>(Handle);
        this.RegisterHandler<ProjectTree.Application.Messages.ProjectSerializer.ProjectDeserializationFailed>(Handle);
    }

    /// <summary>
    /// Starts empty and is replaced by the deserialize result. If the file lists no configurator
    /// devices, AddConfiguratorDevices signals completion at once.
    /// </summary>
    private FList<BoundaryObjects.DeserializedConfiguratorDeviceData>
        _configuratorDevices = FList.Empty;

    /// <summary>
    /// Program data of each device, keyed by the device id generated in AddDeviceComponents. AddPou
    /// fills it only when the POU was created. ToPouComponentContextsBy reads it back and fails for
    /// an id that was never stored.
    /// </summary>
    private readonly Dictionary<Guid, FList<BoundaryObjects.DeserializedProjectComponentData>>
        _deserializedPouComponents = new();

    /// <summary>
    /// Generated once per orchestrator instance and passed to CreateByDeviceTarget on every AddPou
    /// call.
    /// </summary>
    private readonly Guid _pouUId = Guid.NewGuid();

    /// <summary>
    /// Only sends the request, with Self as the reply address. The step ends when DeserializeResult
    /// or ProjectDeserializationFailed comes back.
    /// </summary>
    private Task DeserializeProject() =>
        _projectSerializer.Send(new ProjectTree.Application.Messages.ProjectSerializer.Deserialize(_context.FileName, Self));

    /// <summary>
    /// A project is rejected only when its last-edit version is newer in major, or equal in major
    /// and newer in minor; build and revision are ignored. With IDE 3.1, a file saved with 3.2 or
    /// 4.0 is rejected, while 3.1.9 and 2.9 continue. On rejection the dialog texts are stored
    /// first, so OnSagaRejected can unwrap them.
    /// </summary>
    private Task CanOpenProject() {
        var currentAltaIdeVersion = _context.AltaIdeVersion;
        return _loadedLastEditVersion.ThrowIfNone<InvalidOperationException>()
            .Where(loadedVersion => loadedVersion.Major > currentAltaIdeVersion.Major ||
                                    loadedVersion.Major == currentAltaIdeVersion.Major &&
                                    loadedVersion.Minor > currentAltaIdeVersion.Minor)
            .Tap(_ => _rejectHeader = Properties.Resources.OpenProjectRejectDueVersionHeader)
            .Tap(loadedVersion => _rejectMessage = string.Format(Properties.Resources.OpenProjectRejectDueVersionMessage,
                    loadedVersion, currentAltaIdeVersion.ToString()))
            .Tap(_ => RejectSaga("Alta version less than project version"))
            .IfNone(ContinueSaga)
            .Ignore();
    }

    /// <summary>
    /// Loads the single project from the repository. It sends an error-marking command for each
    /// component id reported as having an intersecting name, then continues the saga.
    /// </summary>
    private Task MarkComponentsWithIntersectingNames() =>
        _projectRepo.Ask<Project>(Messages.ProjectRepository.LoadSingleProject.Instance)
            .AsOption()
            .Tap(project =>
                project.FindComponentsWithIntersectingNames()
                    .ForEach(componentUId => _messageBus.Send(Commands.UpdateProjectComponentErrorCommand.WithError(componentUId))))
            .Then(ContinueSaga);

    /// <summary>
    /// Creates the saga trigger first, so every child can signal it, then builds the project from
    /// the devices read from the file, announces that its creation started, adds each device's
    /// components and hands the project to the repository. The step ends through the trigger,
    /// once every part has reported; a failure on the way fails the saga.
    /// </summary>
    private Task CreateProjectFromDeserializedData() =>
        _devices
            .ToResult(() => new InvalidOperationException())
            .Tap(CreateSagaTrigger)
            .Bind(BuildProject)
            .Tap(NotifyProjectCreationStarted)
            .Bind(AddDeviceComponents)
            .Tap(AddProjectToRepository)
            .OnFailure(_ => SagaFailure());

    /// <summary>
    /// Runs once the repository holds the project: it publishes ProjectCreatedEvent, opens the
    /// configurator devices and includes the libraries of the project's directory. A failure
    /// fails the saga.
    /// </summary>
    private Task OnProjectCreated(Domain.Events.ProjectCreated ev) =>
        _messageBus.Send(new Events.ProjectCreatedEvent(
                ev.ProjectUId,
                ev.FileName.Value,
                FList.Empty.Add(ev.ProjectDeviceTargetUId)))
            .Then(() => AddConfiguratorDevices(ev.FileName))
            .Bind(GetProjectDirectoryPath)
            .Tap(IncludeLibraries)
            .OnFailure(_ => SagaFailure());

    /// <summary>
    /// The device's tasks are in the project now, so its POUs are opened: a program finds its links
    /// from the tasks when it is added. The POU orchestrator signals AllPouComponentsOpened however
    /// it ends; POU data that cannot be resolved fails the saga trigger.
    /// </summary>
    private Task Handle(Messages.OpenProjectSaga.AllTasksOpenedFromFile arg) =>
        ToPouComponentContextsBy(arg.DeviceUId, arg.DeviceTargetUId)
            .Tap(contexts => _pouComponentsOrchestratorFactory
                .Create(new PouContext(
                    contexts,
                    () => _sagaTrigger.Unwrap().Signal(State.AllPouComponentsOpened),
                    arg.DeviceUId,
                    _pouUId))
                .Start())
            .OnFailure(_ => _sagaTrigger.Unwrap().SignalError());

    /// <summary>
    /// Unwrap throws if CreateSagaTrigger has not run, so this reply is only handled correctly once
    /// the trigger exists.
    /// </summary>
    private Task Handle(Messages.OpenProjectSaga.AllCommunicationsOpenedFromFile arg) =>
        _sagaTrigger.Unwrap().Signal(State.AllCommunicationsOpened);

    /// <summary>
    /// Stores every field of the result before ContinueSaga, because the following steps read them.
    /// A missing created or last-edit version falls back to _context.AltaIdeVersion. Such a file
    /// therefore compares equal to the running IDE and is never rejected by CanOpenProject.
    /// </summary>
    private Task Handle(ProjectTree.Application.Messages.ProjectSerializer.DeserializeResult r) =>
        Prelude.Some()
            .Tap(_ => _devices = r.Devices)
            .Tap(_ => _projectUId = r.ProjectUniqueId)
            .Tap(_ => _authors = r.Authors)
            .Tap(_ => _configuratorDevices = r.ConfiguratorDevices)
            .Tap(_ => _loadedCreateVersion = r.CreatedWithIdeVersion.GetOrElse(() => _context.AltaIdeVersion))
            .Tap(_ => _loadedLastEditVersion = r.LastEditedWithIdeVersion.GetOrElse(() => _context.AltaIdeVersion))
            .Tap(_ => ContinueSaga());

    /// <summary>
    /// Any deserialization failure ends the saga as failed.
    /// </summary>
    private Task Handle(ProjectTree.Application.Messages.ProjectSerializer.ProjectDeserializationFailed ev) =>
        SagaFailure();

    /// <summary>
    /// Publishes ProjectSavedEvent, then sends the success result, and only after both completes
    /// the context header. Each step starts after the previous task finishes.
    /// </summary>
    protected override Task OnSagaCompleted() =>
        _messageBus.Send(new Events.ProjectSavedEvent())
            .Then(() => _context.ReturnChannel.Send(ProjectTree.Messages.CommandResults.OpenProjectFromFileResult.AsSuccess()))
            .Then(() => _context.Header.Complete());

    /// <summary>
    /// Follows the same order as completion but replies with a failure result, so the caller always
    /// receives exactly one result before the header completes.
    /// </summary>
    protected override Task OnSagaFailed() =>
        _messageBus.Send(new Events.ProjectSavedEvent())
            .Then(() => _context.ReturnChannel.Send(ProjectTree.Messages.CommandResults.OpenProjectFromFileResult.AsFailure()))
            .Then(() => _context.Header.Complete());

    /// <summary>
    /// Shows the stored header and message as an error dialog before replying with a rejected
    /// result. Both Options must have been set by CanOpenProject.
    /// </summary>
    protected override Task OnSagaRejected() =>
        _messageBus.Send(
            new Commands.ShowMessageViewCommand(
                _rejectMessage.Unwrap(),
                Commands.MessageIcon.Error,
                _rejectHeader.Unwrap()))
            .Then(() => _context.ReturnChannel.Send(ProjectTree.Messages.CommandResults.OpenProjectFromFileResult.AsRejected()))
            .Then(() => _context.Header.Complete());

    /// <summary>
    /// Builds the device inside one Result query. The target must have a component for the device's
    /// modification name and a DeviceVisualConnector; if either is missing, the result fails and no
    /// AddDevice command runs. File names are made absolute relative to the project file. When the
    /// device lists no connection-settings file, a name is derived from the project path and the
    /// component name; otherwise the first listed file is used. On success, a transactional
    /// DeviceAdded handler is chained onto the handler passed in.
    /// </summary>
    private Result<DomainEventHandler> AddDevice(BoundaryObjects.DeserializedDeviceData device, Guid deviceUId, Project project,
        Domain.DeviceTarget.DeviceTarget deviceTarget, DomainEventHandler domainEventHandler) =>
        (from getAbsolutePath in Prelude.Ok(GetAbsolutePath(project.MetaData.FileName))
            let modificationId = device.ModificationName
            from deviceSettingsComponentId in deviceTarget.FindComponentIdByModification(modificationId).ToResult()
            let componentFileNames = Domain.Project.ComponentFileNames.From(device.ComponentData.FileNames.Select(getAbsolutePath))
            let connectionsSettingsFileName = new Domain.Project.SingleFileName(device.ConnectionSettings.FileNames.IsEmpty
                ? PathExtensions.CreateConnectionSettingsFileName(project.MetaData.FileName.GetFilePath(), componentFileNames.ComponentName)
                : getAbsolutePath(device.ConnectionSettings.FileNames.Head))
            from visualConnectorId in deviceTarget.FindVisualConnectorByType<Domain.DeviceTarget.DeviceVisualConnector>()
                .AsOption()
                .Map(connector => connector.DeviceConnectorId)
                .ToResult()
            select (componentFileNames, modificationId, deviceSettingsComponentId, visualConnectorId, connectionsSettingsFileName))
        .Tap(data => project.Execute(new Domain.Project.Commands.AddDevice(
            new Domain.Project.DeviceComponent(
                deviceUId,
                data.componentFileNames,
                data.componentFileNames.ComponentName,
                deviceTarget.GetModificationDisplayNameBy(data.modificationId),
                new Domain.Project.ConnectionSettingsComponent(
                    Guid.NewGuid(),
                    "ConnectionSettings",
                    Domain.Project.ComponentFileNames.From(data.connectionsSettingsFileName)),
                data.deviceSettingsComponentId,
                data.modificationId,
                deviceTarget.UniqueId,
                data.visualConnectorId))))
        .Map(_ => domainEventHandler.AddTransactionalHandler<Domain.Events.DeviceAdded>(HandleAsTransactional, _domainHandlers));

    /// <summary>
    /// TryCatch turns an exception from POU creation or from the AddPou command into a failed
    /// result. The device's program data is stored for ToPouComponentContextsBy only after both
    /// succeed, and the injected PouAdded handler is chained transactionally.
    /// </summary>
    private Result<DomainEventHandler> AddPou(FList<BoundaryObjects.DeserializedProjectComponentData> pouComponents,
        Domain.DeviceTarget.DeviceTarget deviceTarget, Project project, Guid deviceUId, DomainEventHandler domainEventHandler) =>
        Prelude.TryCatch(() => Prelude.Some(_createPouComponentService.CreateByDeviceTarget(deviceTarget, _pouUId))
                .Tap(pou => project.Execute(new Domain.Project.Commands.AddPou(deviceUId, pou))))
            .Tap(_ => _deserializedPouComponents[deviceUId] = pouComponents)
            .Map(_ => domainEventHandler.AddTransactionalHandler<Domain.Events.PouAdded>(_pouAddedEventHandler.Handle, _domainHandlers));

    /// <summary>
    /// Creates the task manager with a fresh id and adds it to the device. The chained
    /// TaskManagerAdded handler starts a task manager orchestrator with the deserialized task
    /// children. It passes Self as the orchestrator to report to, and the instance name and
    /// connectable tasks taken from the event.
    /// </summary>
    private Result<DomainEventHandler> AddTaskManager(FList<BoundaryObjects.DeserializedProjectComponentData> tasks,
        Domain.DeviceTarget.DeviceTarget deviceTarget, Project project, Guid deviceUId, DomainEventHandler domainEventHandler) =>
        Prelude.Ok(Guid.NewGuid())
            .Map(taskManagerUId => _createTaskManagerComponentService.CreateByDeviceTarget(deviceTarget, taskManagerUId))
            .Tap(taskManager => project.Execute(new Domain.Project.Commands.AddTaskManager(deviceUId, taskManager)))
            .Map(_ => domainEventHandler.AddHandler<Domain.Events.TaskManagerAdded>(
                ev => _taskManagerOrchestratorFactory.Create(
                    tasks,
                    Self,
                    new TaskManagerContext(
                        deviceUId,
                        ev.UniqueId,
                        ev.InstanceName,
                        ev.ConnectableTasks,
                        deviceTarget.UniqueId,
                        project.MetaData.FileName)).Start(),
                _domainHandlers));

    /// <summary>
    /// Fails with InvalidOperationException when the target has no communication connector, which
    /// stops the whole device fold. The port comes from that connector. Every connectable component
    /// found for the connector gets the port's connection group and maximum count. The
    /// CommunicationsAdded handler first publishes ComponentAddedEvent and then starts the
    /// communications orchestrator with the deserialized communication components. It uses the
    /// instance name carried by the event, not the resource name given at creation.
    /// </summary>
    private Result<DomainEventHandler> AddCommunication(FList<BoundaryObjects.DeserializedProjectComponentData> communicationComponents,
        Project project, Guid deviceUId, Domain.DeviceTarget.DeviceTarget deviceTarget, DomainEventHandler domainEventHandler) =>
        deviceTarget.FindVisualConnectorByType<Domain.DeviceTarget.CommunicationVisualConnector>()
            .AsOption()
            .ToResult(() => new InvalidOperationException())
            .Bind(visualConnector => Prelude
                .Ok(new Domain.Project.ProjectComponentPort(
                    _createPortService.CreateByConnectorId<Domain.Project.NewProjectComponent, Domain.NewProjectComponentSnapshot>(
                        visualConnector.ConnectorId, deviceTarget)))
                .Map(port => new Domain.Project.CommunicationsComponent(
                    Guid.NewGuid(),
                    Properties.Resources.CommunicationComponentInstanceName,
                    port,
                    visualConnector.ConnectorId,
                    [.. deviceTarget.FindConnectableComponentsBy(visualConnector.ConnectorId)
                        .Select(component => Domain.Project.ConnectableComponent.From(component, port.GetConnectionsGroup(), port.GetMaxCount()))]))
                .Tap(communication => project.Execute(new Domain.Project.Commands.AddCommunication(deviceUId, communication)))
                .Map(communication => domainEventHandler.AddHandler<Domain.Events.CommunicationsAdded>(
                    ev => _messageBus.Send(
                            new Events.ComponentAddedEvent(
                                new ProjectTree.Messages.CommunicationsComponent(
                                    communication.UniqueId,
                                    ev.InstanceName,
                                    deviceUId,
                                    [.. ev.ConnectableComponents.Select(Translator.To)])))
                        .Then(() => _communicationsOrchestratorFactory.Create(
                            new CommunicationsState(
                                deviceUId,
                                communication.UniqueId,
                                ev.InstanceName,
                                communicationComponents,
                                ev.ConnectableComponents,
                                deviceTarget.UniqueId,
                                project.MetaData.FileName),
                            Self).Start()),
                    _domainHandlers)));

    /// <summary>
    /// With no configurator devices, it signals AllConfiguratorDevicesOpened immediately. Otherwise
    /// it creates a count trigger sized to the device count, whose callback sends that signal; with
    /// three devices, the callback belongs to a trigger created with count three. Each configurator
    /// orchestrator gets the shared count trigger. The method returns Ok whenever the saga trigger
    /// exists.
    /// </summary>
    private Task<Result<Unit>> AddConfiguratorDevices(Domain.Project.SingleFileName projectFileName) =>
        _sagaTrigger
            .ToResult(() => new InvalidOperationException())
            .Bind(sagaTrigger =>
                Prelude.Some()
                    .Where(_ => !_configuratorDevices.IsEmpty)
                    .IfNone(() => sagaTrigger.Signal(State.AllConfiguratorDevicesOpened))
                    .Map(_ => Trigger.CreateByCount(
                        _configuratorDevices.Count(),
                        () => sagaTrigger.Signal(State.AllConfiguratorDevicesOpened)))
                    .Tap(trigger =>
                        _configuratorDevices.ForEach(data => _configuratorDeviceOrchestratorFactory
                            .Create(projectFileName, data, trigger)
                            .Start()))
                    .Match(_ => Prelude.Ok(Unit.Default), () => Prelude.Ok(Unit.Default)));

    /// <summary>
    /// Returned as a delegate so BuildProject can register it for ProjectCreated.
    /// </summary>
    private Func<Domain.Events.ProjectCreated, Task> HandleProjectCreated() =>
        OnProjectCreated;

    /// <summary>
    /// Starts one device orchestrator per DeviceAdded event and hands it the saga trigger, which is
    /// unwrapped at event time and throws if the trigger does not exist yet.
    /// </summary>
    private Func<Domain.Events.DeviceAdded, Task> HandleDeviceAdded() =>
        ev => _deviceOrchestratorFactory.Create(new DeviceContext(ev.Device), _sagaTrigger.Unwrap()).Start();

    /// <summary>
    /// Registered as a transactional handler by AddDevice. It publishes the new device, including
    /// its connection-settings component id and the fixed connection-settings plugin urn.
    /// </summary>
    private Task
        HandleAsTransactional(Domain.Events.DeviceAdded ev) =>
        _messageBus.Send(
            new Events.DeviceAddedEvent(
                ev.Device.UniqueId,
                ev.Device.InstanceName,
                ev.Device.Content.DisplayName,
                ev.Device.Content.PluginUrn,
                Domain.Project.DeviceComponent.ConnectionSettingsPluginUrn,
                ev.Device.ConnectionSettings.UniqueId));

    /// <summary>
    /// Collects the directory of every non-blank file name across component data, task manager,
    /// connection settings, communications and programs, and removes duplicates. For example,
    /// Lib/a.st and Lib/b.st yield the single entry Lib. A file name whose directory name is null
    /// throws InvalidOperationException.
    /// </summary>
    private static ImmutableArray<string> GetSourceDirectoryPaths(FList<BoundaryObjects.DeserializedDeviceData> devices) =>
        [.. devices.SelectMany(device => new[]
            {
                device.ComponentData,
                device.TaskManager,
                device.ConnectionSettings
            }
            .Concat(device.Communications)
            .Concat(device.Programs)
            .SelectMany(projectComponent => projectComponent.FileNames
                .Aggregate(ImmutableArray<string>.Empty, (accumulator, current) => string.IsNullOrWhiteSpace(current)
                    ? accumulator
                    : accumulator.Add(Path.GetDirectoryName(current) ?? throw new InvalidOperationException()))))
            .Distinct()];

    /// <summary>
    /// Sends the directory list to the fort dispatcher with two callbacks. The one that receives an
    /// argument sends InitializeLibraryManagerCommand and discards its result; the parameterless
    /// one does nothing.
    /// </summary>
    private Task IncludeSourceDirectories(ImmutableArray<string> directoryPaths, string fortManifestFilePath) =>
        _fortDispatcher.Send(
            new Messages.UpdateSourceDirectories(
                directoryPaths,
                fortManifestFilePath,
                _ => _messageBus.Send(
                    new InitializeLibraryManagerCommand(
                        _returnAddress.CreateSingleMessageChannel<ExtensionsBridge.Messages.CommandResults.InitializeLibraryManagerResult>(
                            _ => Task.CompletedTask),
                        fortManifestFilePath)),
                () => Task.CompletedTask));

    /// <summary>
    /// Captures the project file's path once and returns a function that joins it with a file name.
    /// Path.Combine returns a rooted file name unchanged, so absolute entries are kept as they are.
    /// </summary>
    private static Func<string, string> GetAbsolutePath(ProjectTree.Application.Domain.Project.SingleFileName projectFileName) =>
        Prelude.Some(projectFileName.GetFilePath())
            .Map<string, Func<string, string>>(path => fileName => Path.Combine(path, fileName))
            .Unwrap();

    /// <summary>
    /// Loads the target component by id within the given device target. A None becomes a failed
    /// result carrying the formatted TargetComponentNotFound message. The file names are made
    /// absolute and filtered by the ExistFile condition.
    /// </summary>
    private Task<Result<(Domain.DeviceTarget.Component component, ProjectTree.Application.Domain.Project.ComponentFileNames componentFileNames)>>
        LoadComponent(BoundaryObjects.DeserializedProjectComponentData data, string deviceTargetUId, Func<string, string> getAbsolutePath) =>
        _deviceTargetRepo
            .Ask<Option<Domain.DeviceTarget.Component>>(new Messages.DeviceTargetRepository.LoadComponentById(data.TargetComponentId, deviceTargetUId))
            .ToResult(() => new InvalidOperationException(string.Format(Properties.Resources.TargetComponentNotFound, data.TargetComponentId)))
            .Map(component => (component,
                ProjectTree.Application.Domain.Project.ComponentFileNames.ByCondition(
                    data.FileNames.Select(getAbsolutePath), _fileSystemManager.ExistFile)));

    /// <summary>
    /// Reads the program data stored by AddPou for the device and fails if none was stored. It
    /// loads all components concurrently, and Sequence makes one missing component fail the whole
    /// list. Each context gets a fresh id, an editor info built from the plugin urn and the
    /// component's display name, and paths made absolute against _context.FileName.
    /// </summary>
    private Task<Result<FList<PouComponentContext>>> ToPouComponentContextsBy(Guid deviceUId, string deviceTargetUId) =>
        _deserializedPouComponents
            .GetValueOrNone(deviceUId)
            .ToResult()
            .SelectMany(pouComponentsData => Task
                .WhenAll(pouComponentsData.Select(data => LoadComponent(
                    data,
                    deviceTargetUId,
                    GetAbsolutePath(new(_context.FileName))).Map(
                    tuple => new PouComponentContext(
                        Guid.NewGuid(),
                        new ProjectTree.Application.Domain.Project.ComponentEditorInfo(data.PluginUrn, tuple.component.GetDisplayName()),
                        tuple.componentFileNames,
                        data.TargetComponentId)))).Then(results => results
                .Sequence()
                .Map(contexts => contexts.ToFList())),
                (pouComponentsData, contexts) => contexts);

    /// <summary>
    /// The trigger waits for State.All with no timeout. It continues the saga when all states are
    /// signalled and fails it on failure, so a child that never signals leaves the saga waiting.
    /// </summary>
    private void CreateSagaTrigger(FList<BoundaryObjects.DeserializedDeviceData> devices)
        => _sagaTrigger = Trigger.Create<State>(
            State.All,
            ContinueSaga,
            SagaFailure,
            AgentModel.Timeout.AsInfinite());

    /// <summary>
    /// Loads every device's target concurrently. Any missing target, project id, author or version
    /// fails the result. The project metadata takes target ids and versions in load order.
    /// ProjectCreated and DeviceAdded handlers are registered here before any component is added,
    /// so the events raised while the project is built reach them.
    /// </summary>
    private Task<Result<(FList<(BoundaryObjects.DeserializedDeviceData device, Domain.DeviceTarget.DeviceTarget target)> deviceTargets,
        Project project, DomainEventHandler handler, Guid projectUId)>> BuildProject(FList<BoundaryObjects.DeserializedDeviceData> devices) =>
        from targets in Task
            .WhenAll(devices.Select(device =>
                _deviceTargetRepo
                    .Ask<Option<Domain.DeviceTarget.DeviceTarget>>(new Messages.DeviceTargetRepository.LoadDeviceTargetByUniqueId(device.TargetUniqueId))
                    .ToResult(() => new InvalidOperationException())))
            .Then(results => results.Sequence().Map(loadedTargets => loadedTargets.ToFList()))
        from projectUId in _projectUId.ToResult()
        from project in
            from author in _authors.ToResult()
            from createVersion in _loadedCreateVersion.ToResult(() => new InvalidOperationException())
            from lastEditVersion in _loadedLastEditVersion.ToResult(() => new InvalidOperationException())
            select new Project(
                projectUId,
                new Domain.Project.MetaData(
                    new Domain.Project.SingleFileName(_context.FileName),
                    targets.Select(t => t.UniqueId),
                    targets.Select(t => t.Metadata.Version),
                    author,
                    lastEditVersion,
                    createVersion),
                targets.Select(t => t.Metadata.TargetUniqueId))
        let handler = _domainHandlers
            .RegisterHandler<Domain.Events.ProjectCreated>(HandleProjectCreated())
            .AddHandler(HandleDeviceAdded(), _domainHandlers)
        select (devices.Zip(targets).ToFList(), project, handler, projectUId);

    /// <summary>
    /// Publishes the target file names and ids taken from the device-target pairs, together with
    /// the project file name and id.
    /// </summary>
    private Task NotifyProjectCreationStarted(
        (FList<(BoundaryObjects.DeserializedDeviceData device, Domain.DeviceTarget.DeviceTarget target)> deviceTargets,
            Project project, DomainEventHandler handler, Guid projectUId) tpl) =>
        _messageBus.Send(new JalmenexAlta.Messages.Events.ProjectCreationStartedEvent(
            tpl.deviceTargets.Select(
                item => new JalmenexAlta.Messages.DeviceTarget(
                    item.Item2.FileName,
                    item.Item2.UniqueId)),
            _context.FileName,
            tpl.projectUId));

    /// <summary>
    /// Folds over the device-target pairs. Each pair gets a new device id, then device, POU, task
    /// manager and communications are added in that order, each step receiving the handler returned
    /// by the previous one. After the first failure, the accumulated result stays failed and later
    /// pairs add nothing.
    /// </summary>
    private Result<(Project project, DomainEventHandler handler)> AddDeviceComponents(
        (FList<(BoundaryObjects.DeserializedDeviceData device, Domain.DeviceTarget.DeviceTarget target)> deviceTargets,
            Project project, DomainEventHandler handler, Guid projectUId) tpl) =>
        tpl.deviceTargets
            .Aggregate(
                Prelude.Ok(tpl.handler),
                (eventHandler, data) => data.Apply((device, target) =>
                    Prelude.Ok(Guid.NewGuid()).Bind(deviceUId =>
                        from h in eventHandler
                        from h1 in AddDevice(device, deviceUId, tpl.project, target, h)
                        from h2 in AddPou(device.Programs, target, tpl.project, deviceUId, h1)
                        from h3 in AddTaskManager(device.TaskManager.Children, target, tpl.project, deviceUId, h2)
                        from h4 in AddCommunication(device.Communications, tpl.project, deviceUId, target, h3)
                        select h4)))
            .Map(handler => (tpl.project, handler));

    /// <summary>
    /// Sends the project with the handler chain built while adding components. The completion
    /// callback ignores its argument.
    /// </summary>
    private Task AddProjectToRepository((Project project, DomainEventHandler handler) tpl) =>
        _projectRepo.Send(new Messages.ProjectRepository.CreateProject(tpl.project, _ => Task.CompletedTask, tpl.handler));

    /// <summary>
    /// Takes Unit so it can follow a Unit result in a chain. A file name with no directory part
    /// fails with InvalidOperationException.
    /// </summary>
    private Result<string> GetProjectDirectoryPath(Unit _) =>
        Path.GetDirectoryName(_context.FileName)
            .AsOption()
            .ToResult(() => new InvalidOperationException());

    /// <summary>
    /// When Fort.toml exists in the project directory, the collected source directories are
    /// included directly. Otherwise the user is told that included-library information was lost. At
    /// the same time the fort dispatcher is asked to initialize the directory with the stored
    /// authors and to include the directories only after that.
    /// </summary>
    private Task IncludeLibraries(string projectDirectoryPath) =>
        Prelude.Some(GetSourceDirectoryPaths(_devices.Unwrap()))
            .IfElse(
                _ => _fileSystemManager.ExistFile(Path.Combine(projectDirectoryPath, "Fort.toml")),
                directoryPaths => IncludeSourceDirectories(directoryPaths, projectDirectoryPath),
                directoryPaths => Task.WhenAll(
                    _messageBus.Send(new Commands.ShowNotificationCommand(
                        Properties.Resources.IncludedLibrariesInformationLost,
                        string.Format(Properties.Resources.ProjectFileNotFound, "Fort.toml"))),
                    _fortDispatcher.Send(new Messages.Initialize(
                        projectDirectoryPath,
                        _authors.Unwrap(),
                        () => IncludeSourceDirectories(directoryPaths, projectDirectoryPath)))));
}
