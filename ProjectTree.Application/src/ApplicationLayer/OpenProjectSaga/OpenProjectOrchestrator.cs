/*
 * Opens a saved project as a message-driven saga. It resets plugins, asks the serializer to
 * deserialize the file, rebuilds a Project aggregate device by device, and sends it to the project
 * repository. For each device, AddDevice, AddPouComponents, AddTaskManager and AddCommunication
 * run in that order, and each adds domain-event handlers to one DomainEventHandler that is passed
 * along and then sent with the project in CreateProject. Those handlers announce components on the
 * message bus and send OpenComponentFromFileCommand messages, whose replies mark failed components
 * unavailable. Progress is held in _sagaState, whose trigger decides when the request header is
 * completed.
 */
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using MessageBus.MessageHeaders;
using JalmenexAlta.Messages.Commands;
using JalmenexAlta.Messages.Events;
using PluginsBridge.Messages;
using PluginsBridge.Messages.Commands;
using PluginsBridge.Messages.CommandResults;
using ProjectTree.Application.BoundaryObjects;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.Project.Commands;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Messages.DeviceTargetRepository;
using ProjectTree.Application.Messages.OpenProjectSaga;
using ProjectTree.Application.Messages.ProjectRepository;
using ProjectTree.Application.Messages.ProjectSerializer;
using ProjectTree.Application.Properties;
using ProjectTree.Messages.Events;
using UniformResourceName;
using static FunctionalProgramming.Prelude;
using Component = ProjectTree.Application.Domain.DeviceTarget.Component;
using PouType = ProjectTree.Messages.PouType;
using Project = ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.ApplicationLayer.OpenProjectSaga;

internal partial class OpenProjectOrchestrator : BaseAgent
{
    /// <summary>
    /// Null until DeserializeResult is handled, then replaced by handlers that get back an updated
    /// SagaState. Handlers that read it (ProjectOpeningFailed, MultipleUartUsageDetected,
    /// AllCommunicationsOpenedFromFile, ProgramAdded) rely on DeserializeResult having been handled
    /// first.
    /// </summary>
    private SagaState _sagaState;
    private readonly IAgent<Exception> _errorHandler;
    private readonly IAgent<LogMessage> _logAgent;
    private readonly IRepositoryAgent<DeviceTarget> _deviceTargetRepo;
    /// <summary>
    /// Chosen by the InjectAgent Serializer attribute on the constructor parameter. Deserialize
    /// messages sent to it carry Self as the reply target.
    /// </summary>
    private readonly IAgent _projectSerializer;
    private readonly IRepositoryAgent<Project.Project> _projectRepo;
    private readonly CreatePouComponentService _createPouComponentService;
    private readonly CreateTaskManagerComponentService _createTaskManagerComponentService;
    private readonly IDomainHandlers _domainHandlers;
    private readonly MessageBus.IMessageBus _messageBus;
    private readonly IFileSystemManager _fileSystemManager;
    private readonly IDomainEventHandler<PouAdded> _pouAddedEventHandler;
    private readonly ITaskManagerAddedEventHandler _taskManagerAddedEventHandler;
    private readonly ICreatePortService _createPortService;
    /// <summary>
    /// Builds reply headers and single-message channels, so each command sent with such a header
    /// has its own callback for its reply.
    /// </summary>
    private readonly MessageBus.IReturnAddress _returnAddress;
    private readonly ICommunicationsAddedEventHandler _communicationAddedEventHandler;
    
    public OpenProjectOrchestrator(IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IRepositoryAgent<DeviceTarget> deviceTargetRepo,
        [InjectAgent(InjectingAgentType.Serializer)]
        IAgent projectSerializer,
        IRepositoryAgent<Project.Project> projectRepo,
        CreatePouComponentService createPouComponentService,
        CreateTaskManagerComponentService createTaskManagerComponentService,
        IDomainHandlers domainHandlers, 
        MessageBus.IMessageBus messageBus,
        IFileSystemManager fileSystemManager,
        IDomainEventHandler<PouAdded> pouAddedEventHandler,
        ITaskManagerAddedEventHandler taskManagerAddedEventHandler,
        ICreatePortService createPortService,
        MessageBus.IReturnAddress returnAddress,
        ICommunicationsAddedEventHandler communicationAddedEventHandler) : base(
        errorHandler, 
        logAgent
    )
    {
        _errorHandler = errorHandler;
        _logAgent = logAgent;
        _deviceTargetRepo = deviceTargetRepo;
        _projectSerializer = projectSerializer;
        _projectRepo = projectRepo;
        _createPouComponentService = createPouComponentService;
        _createTaskManagerComponentService = createTaskManagerComponentService;
        _domainHandlers = domainHandlers;
        _messageBus = messageBus;
        _fileSystemManager = fileSystemManager;
        _pouAddedEventHandler = pouAddedEventHandler;
        _taskManagerAddedEventHandler = taskManagerAddedEventHandler;
        _createPortService = createPortService;
        _returnAddress = returnAddress;
        _communicationAddedEventHandler = communicationAddedEventHandler;
        // Each message type is routed to the matching Handle overload. ProjectOpeningFailed goes
        // to a void overload that only signals an error on the saga trigger.
        RegisterHandler<OpenProjectFromFile>(Handle);
        RegisterHandler<DeserializeResult>(Handle);
        RegisterHandler<AllTasksOpenedFromFile>(Handle);
        RegisterHandler<AllCommunicationsOpenedFromFile>(Handle);
        RegisterHandler<MultipleUartUsageDetected>(Handle);
        RegisterHandler<ProjectOpeningFailed>(Handle);
    }

    /// <summary>
    /// Plugins are reset before anything is deserialized. Only a successful ResetPluginResult sends
    /// Deserialize, which passes on the original header and file name. On failure, the end of the
    /// saga is logged and the header is completed at once, so no project is built.
    /// </summary>
    private Task Handle(OpenProjectFromFile c) =>
        Prelude.Some(Unit.Default)
            .Tap(_ => _logAgent.Send(new LogMessage(Resources.BeginProjectOpeningSaga)))
            .Tap(_ => _messageBus.Send(new ResetPluginsCommand(
                _returnAddress.CreateHeader<ResetPluginResult>(
                _returnAddress.CreateSingleMessageChannel<ResetPluginResult>(
                    r => !r.IsFailure
                        ? _projectSerializer.Send(new Deserialize(c.Header, c.FileName, Self))
                        : Prelude.Some(Unit.Default)
                            .Tap(_ => _logAgent.Send(new LogMessage(Resources.EndProjectOpeningSaga)))
                            .Tap(_ => c.Header.Complete())))))
            );

    /// <summary>
    /// Loads each device's target from the repository by TargetUniqueId, throwing if none is found,
    /// and awaits all loads together. The loaded targets feed ProjectCreationStartedEvent and the
    /// project's target ids. The handler chain starts with a transactional ProjectStored handler
    /// that publishes ProjectCreatedEvent, plus the DeviceAdded opener. It is then folded over the
    /// devices: each device gets a new GUID and runs the four Add steps with targets.Head, after
    /// which targets is moved to its tail. The project and the final handler are sent to the
    /// repository as CreateProject.
    /// </summary>
    private Task Handle(DeserializeResult r) =>
            Prelude.Some(r.Devices)
                .Tap(c =>
                {
                    // The trigger has a count of 2. Its first callback publishes ProjectSavedEvent
                    // and ProjectCreationEndedEvent, logs the end and completes the request
                    // header. The second callback only completes the header. Signal is called from
                    // AllCommunicationsOpenedFromFile handling and from OpenAddedPrograms, and
                    // SignalError from the error handlers.
                    _sagaState = new SagaState(Trigger.CreateByCount(2,
                        () => Prelude.Some(Unit.Default)
                            .Tap(_ => _messageBus.Send(new ProjectSavedEvent()))
                            .Tap(_ => _messageBus.Send(new ProjectCreationEndedEvent()))
                            .Tap(_ => _logAgent.Send(new LogMessage(Resources.EndProjectOpeningSaga)))
                            .Tap(_ => r.Header.Complete()),
                        () => Prelude.Some(Unit.Default).AsTask().Tap(_ => r.Header.Complete())));
                })
                .Map(devices => (devices, devices.Select( data => _deviceTargetRepo.Ask(new LoadDeviceTargetByUniqueId(data.TargetUniqueId))
                    .AsOption()
                    .GetOrElse(() => throw new InvalidOperationException()))))
                .Map(async tuple => (tuple.Item1, await Task.WhenAll(tuple.Item2).Select(tasks => tasks.ToFList())))
                .Tap(tuple => _messageBus.Send(new ProjectCreationStartedEvent(tuple.Item2.Select(item => new JalmenexAlta.Messages.DeviceTarget(item.FileName, item.UniqueId)), r.ProjectFileName)))
                .Map(tuple => tuple.Append(new Project.Project(r.ProjectUniqueId,
                    new ProjectTree.Application.Domain.Project.MetaData(
                        new SingleFileName(r.ProjectFileName), 
                        tuple.Item1.Select(t => t.TargetUniqueId),
                        tuple.Item1.Select(d => d.TargetVersion)
                    ),
                        tuple.Item2.Select(t => t.Metadata.TargetUniqueId))))
                .Bind(tuple => tuple.Apply((devices, targets, project) => Prelude.Some(_domainHandlers.RegisterTransactionalHandler<ProjectStored>(ev =>
                            _messageBus.Send(new ProjectCreatedEvent(ev.ProjectUId, ev.FileName,
                            FList.Empty.Add(ev.ProjectDeviceTargetUId))))
                        .AddHandler(HandleDeviceAdded(), _domainHandlers))
                    .Map(handler => devices.Aggregate(handler, (eventHandler, data) =>
                        Prelude.Some(Guid.NewGuid())
                            .Map(deviceUId =>
                                from h1 in AddDevice(data, deviceUId, project, targets.Head, eventHandler)
                                from h2 in AddPouComponents(data.Programs, targets.Head, project, deviceUId, h1)
                                from h3 in AddTaskManager(data.TaskManager.Children, targets.Head, project, deviceUId, h2)
                                from h4 in AddCommunication(data.Communications, project, deviceUId, targets.Head, h3)
                                select h4)
                            .Tap(_ => targets = targets.Tail)
                            .Unwrap()))
                    .Map(handler => (project, handler))))
                .Tap(tuple => _projectRepo.Send(new CreateProject(tuple.Item1, tuple.Item2)));

    /// <summary>
    /// Device file names are made absolute against the project file's path. If the device has no
    /// connection-settings file names, a default name is built from that path and the component
    /// name; otherwise the first name is made absolute. A missing settings component for
    /// ModificationName, or a missing DeviceVisualConnector, throws InvalidOperationException. The
    /// device is added with a fresh connection-settings component, and a transactional DeviceAdded
    /// handler is appended to the returned chain.
    /// </summary>
    private Task<DomainEventHandler> AddDevice(
        DeserializedDeviceData device,
        Guid deviceUId,
        Project.Project project,
        DeviceTarget deviceTarget,
        DomainEventHandler domainEventHandler) =>
        Prelude.Some(GetAbsolutePath(project.MetaData.FileName))
            .Map(getAbsolutePath => (getAbsolutePath,
                ComponentFileNames.From(device.ComponentData.FileNames.Select(getAbsolutePath))))
            .Map(t => (t.Item2, device.ModificationName, deviceTarget.FindSettingsComponentIdBy(device.ModificationName)
                    .GetOrElse(() => throw new InvalidOperationException()),
                new SingleFileName(device.ConnectionSettings.FileNames.IsEmpty
                    ? PathExtensions.CreateConnectionSettingsFileName(project.MetaData.FileName.GetFilePath(),
                        t.Item2.ComponentName)
                    : t.Item1(device.ConnectionSettings.FileNames.Head)), deviceTarget
                    .FindVisualConnectorByType<DeviceVisualConnector>()
                    .AsOption().Map(connector => connector.DeviceConnectorId)
                    .GetOrElse(() => throw new InvalidOperationException())))
            .Tap(t => project.Execute(new AddDevice(new DeviceComponent(deviceUId, t.Item1, t.Item1.ComponentName,
                t.Item2, new ConnectionSettingsComponent(Guid.NewGuid(), "ConnectionSettings",
                    ComponentFileNames.From(t.Item4)), t.Item3, t.Item2, deviceTarget.UniqueId,
                t.Item5))))
            .Map(_ => domainEventHandler.AddTransactionalHandler<DeviceAdded>(HandleAsTransactional,
                _domainHandlers))
            .AsTask()
            .Unwrap();


    /// <summary>
    /// Publishes the device's own plugin URN together with the fixed connection-settings plugin URN
    /// and the connection-settings component id, so both components are announced in one event.
    /// </summary>
    private async Task HandleAsTransactional(DeviceAdded ev)
    {
        await _messageBus.Send(new DeviceAddedEvent(ev.Device.UniqueId, ev.Device.Name,
            ev.Device.ModificationName, ev.Device.Content.PluginUrn, Project.DeviceComponent.ConnectionSettingsPluginUrn,
            ev.Device.ConnectionSettings.UniqueId));
    }

    /// <summary>
    /// Reloads the device's target, throwing if the target or its component is missing, and
    /// translates that component for the plugin. It sends two OpenComponentFromFileCommand
    /// messages. The first is for the device files with the translated component, and its reply's
    /// second branch marks the returned id unavailable. The second is for the connection-settings
    /// files with an empty TargetComponent, and its reply is ignored.
    /// </summary>
    private Func<DeviceAdded, Task> HandleDeviceAdded() => async ev => await Task.CompletedTask
        .Tap(() => Prelude.Some(ev.Device)
            .Tap(device => _deviceTargetRepo.Ask(new LoadDeviceTargetByUniqueId(device.TargetUniqueId))
                .AsOption()
                .IfNone(() => throw new InvalidOperationException())
                .Map(deviceTarget => Translator.ToDeviceTargetComponent(deviceTarget.FindComponentById(device.TargetComponentId)
                    .GetOrElse(() => throw new InvalidOperationException()), deviceTarget))
                .Tap(component => Task.WhenAll(Prelude.Some(_returnAddress.CreateSingleMessageChannel<OpenComponentFromFileResult>(r =>
                                r.Handle(_ => Task.CompletedTask, uId => _messageBus.Send(new MarkComponentAsUnavailableCommand(uId, Resources.UnavailableComponentToolTipMessage,
                                    Resources.UnavailableComponentToolTipTitle)))))
                            .Tap(channel => _messageBus.Send(new OpenComponentFromFileCommand(_returnAddress.CreateHeader(channel),
                                    device.FileNames.GetFileNames().ToImmutableArray(),
                                    device.Content.PluginUrn, device.UniqueId, component))),
                        Prelude.Some(_returnAddress.CreateSingleMessageChannel<OpenComponentFromFileResult>(_ => Task.CompletedTask))
                            .Tap(channel => _messageBus.Send(new OpenComponentFromFileCommand(_returnAddress.CreateHeader(channel),
                                    device.ConnectionSettings.FileNames.GetFileNames().ToImmutableArray(),
                                    device.ConnectionSettings.Content.PluginUrn, device.ConnectionSettings.UniqueId, new TargetComponent("", [])))))))
            .Ignore());


    /// <summary>
    /// Adds one POU container built from the device target, then adds each program by loading its
    /// target component and giving it a new GUID. Dispatch is by PouType, and any type other than
    /// Program, Function or FunctionBlock is skipped. A missing target component throws from
    /// GetComponent. Handlers for PouAdded and for the valid and invalid variants of all three POU
    /// kinds are appended to the chain.
    /// </summary>
    private Task<DomainEventHandler> AddPouComponents(FList<DeserializedPouComponentData> programs, DeviceTarget deviceTarget, Project.Project project, Guid deviceUId, DomainEventHandler domainEventHandler)
    {
        var pouComponent = Prelude.Some(_createPouComponentService.CreateByDeviceTarget(deviceTarget))
            .Tap(pou => project.Execute(new AddPou(deviceUId, pou)));
        return pouComponent.Tap(_ => programs.ForEach(program => GetComponent(program.Component.TargetComponentId, program.Component.FileNames, 
                        deviceTarget.UniqueId, GetAbsolutePath(project.MetaData.FileName))
                    .AsOption()
                    .Map(tuple => (Guid.NewGuid(), tuple.Item1, tuple.Item2))
                    .Tap(tuple => program.Type switch
                        {
                            BoundaryObjects.PouType.Program => AddProgram(tuple.Item2, tuple.Item3,
                                project, tuple.Item1),
                            BoundaryObjects.PouType.Function => AddFunction(tuple.Item2, tuple.Item3, project,
                                tuple.Item1, deviceUId),
                            BoundaryObjects.PouType.FunctionBlock => AddFunctionBlock(tuple.Item2, tuple.Item3,
                                project, tuple.Item1, deviceUId),
                            _ => Task.CompletedTask
                        })))
            .Map(_ => domainEventHandler
                .AddTransactionalHandler<PouAdded>(_pouAddedEventHandler.Handle, _domainHandlers)
                .AddTransactionalHandler<ProgramAdded>(Handle, _domainHandlers)
                .AddTransactionalHandler<InvalidProgramAdded>(Handle, _domainHandlers)
                .AddTransactionalHandler<FunctionAdded>(Handle, _domainHandlers)
                .AddTransactionalHandler<InvalidFunctionAdded>(Handle, _domainHandlers)
                .AddTransactionalHandler<FunctionBlockAdded>(Handle, _domainHandlers)
                .AddTransactionalHandler<InvalidFunctionBlockAdded>(Handle, _domainHandlers))
            .Unwrap();
    }


    /// <summary>
    /// Editor info comes from the component's EditorPluginName, read as a URN NSS, and its display
    /// name. If executing AddProgram throws, the exception is caught, and an InvalidProgramAdded
    /// event holding the program and the exception is recorded instead. Unlike functions and
    /// function blocks, no device id is passed.
    /// </summary>
    private static Task AddProgram(Component targetComponent, ComponentFileNames fileNames,
        Project.Project project, Guid componentUId) =>
        Prelude.Some(new ComponentEditorInfo(Urn.FromNss(targetComponent.EditorPluginName),
                targetComponent.GetDisplayName())).AsTask()
            .Map(editorInfo =>
                new ProgramComponent(componentUId, editorInfo, 
                    fileNames.ComponentName, targetComponent.Id, fileNames))
            .Tap(program => Prelude.TryCatch(() => project.Execute(new AddProgram(program)))
                .OnFailure(ex => project.RecordEvent(new InvalidProgramAdded(program, ex))))
            .Ignore();

    /// <summary>
    /// Same pattern as AddProgram, except the command is scoped to deviceUId and a failure records
    /// InvalidFunctionAdded.
    /// </summary>
    private static Task AddFunction(Component component, ComponentFileNames fileNames,
        Project.Project project, Guid componentUId, Guid deviceUId) =>
        Prelude.Some(new ComponentEditorInfo(Urn.FromNss(component.EditorPluginName),
                component.GetDisplayName())).AsTask()
            .Map(editorInfo => new FunctionComponent(componentUId, editorInfo, 
                fileNames.ComponentName, component.Id, fileNames))
            .Tap(function => Prelude.TryCatch(() => project.Execute(new AddFunction(deviceUId, function)))
                .OnFailure(ex => project.RecordEvent(new InvalidFunctionAdded(function, ex))))
            .Ignore();

    /// <summary>
    /// Same pattern as AddFunction, but for function blocks, and a failure records
    /// InvalidFunctionBlockAdded.
    /// </summary>
    private static Task AddFunctionBlock(Component component, ComponentFileNames fileNames,
        Project.Project project, Guid componentUId, Guid deviceUId) =>
        Prelude.Some(new ComponentEditorInfo(Urn.FromNss(component.EditorPluginName),
                component.GetDisplayName())).AsTask()
            .Map(editorInfo =>
                new FunctionBlockComponent(componentUId, editorInfo, 
                    fileNames.ComponentName, component.Id, fileNames))
            .Tap(functionBlock => Prelude.TryCatch(() => project.Execute(new AddFunctionBlock(deviceUId, functionBlock)))
                .OnFailure(ex => project.RecordEvent(new InvalidFunctionBlockAdded(functionBlock, ex))))
            .Ignore();

    /// <summary>
    /// Creates a task manager with a new GUID and adds it to the device. The TaskManagerAdded
    /// handler is built with the deserialized task data, the target id, the project file name, the
    /// device id and Self, and is added as a non-transactional handler. The GetOrElse branch cannot
    /// run, since the option is always Some.
    /// </summary>
    private Task<DomainEventHandler> AddTaskManager(
        FList<DeserializedProjectComponentData> tasks,
        DeviceTarget deviceTarget,
        Project.Project project,
        Guid deviceUId,
        DomainEventHandler domainEventHandler) =>
        Task.FromResult(
            Prelude.Some(Guid.NewGuid())
                .Map(taskManagerUid => _createTaskManagerComponentService.CreateByDeviceTarget(deviceTarget, taskManagerUid))
                .Tap(taskManager => project.Execute(new AddTaskManager(deviceUId, taskManager)))
                .Map(_ => domainEventHandler.AddHandler<TaskManagerAdded>(
                    _taskManagerAddedEventHandler.Handle(tasks, deviceTarget.UniqueId, project.MetaData.FileName, deviceUId, Self),
                    _domainHandlers))
                .GetOrElse(() => throw new InvalidOperationException())
        );

    /// <summary>
    /// Routes a failure report into the saga trigger's error path, which completes the request
    /// header without publishing the saved events.
    /// </summary>
    private void Handle(ProjectOpeningFailed arg)
    {
        _sagaState.Trigger.SignalError();
    }

    /// <summary>
    /// A device target without a CommunicationVisualConnector throws InvalidOperationException, so
    /// opening fails for such a device. Otherwise a communications component with a new GUID is
    /// added. Its port is created from that connector id, and a CommunicationsAdded handler
    /// receives the deserialized communication components, the new component id and Self.
    /// </summary>
    private async Task<DomainEventHandler> AddCommunication(FList<DeserializedProjectComponentData> communicationComponents,
        Project.Project project,
        Guid deviceUId,
        DeviceTarget deviceTarget,
        DomainEventHandler domainEventHandler)
    {
        var visualConnector = deviceTarget.FindVisualConnectorByType<CommunicationVisualConnector>().AsOption();
        return await visualConnector.Match(async visualConnector =>
        {
            var communication = Prelude.Some(new CommunicationsComponent(Guid.NewGuid(), 
                    Resources.CommunicationComponentInstanceName,
                    new ProjectComponentPort(_createPortService
                        .CreateByConnectorId<NewProjectComponent, NewProjectComponentSnapshot>(
                            visualConnector.ConnectorId, deviceTarget)), visualConnector.ConnectorId));
            return await Task.FromResult(communication.Tap(communication => project.Execute(new AddCommunication(deviceUId, communication)))
                    .Map(communication => domainEventHandler.AddHandler<CommunicationsAdded>(
                        _communicationAddedEventHandler.Handle(communicationComponents, project.MetaData.FileName, communication.UniqueId, deviceTarget.UniqueId, deviceUId, Self),
                        _domainHandlers)).GetOrElse(() => throw new InvalidOperationException()));
        }, () => throw new InvalidOperationException());
    }

    /// <summary>
    /// Signals the saga trigger, then publishes the distinct UART components from all stored
    /// MultipleUartUsageDetected events. For example, events listing [A, B] and [B, C] give [A, B,
    /// C]. The event is sent even when no UART usage was recorded.
    /// </summary>
    private Task Handle(AllCommunicationsOpenedFromFile arg) => 
        Prelude.Some(_sagaState.MultipleUartUsageDetectedEvents).Tap(_ => _sagaState.Trigger.Signal())
            .Map(events => events.SelectMany(ev => ev.UartComponents).Distinct())
            .Tap(uartUids => _messageBus.Send(new MultipleUartUsageDetectedEvent(uartUids)));

    
    /// <summary>
    /// Functions and function blocks are opened as soon as their added event is handled. Programs
    /// are only recorded here and opened later by OpenAddedPrograms.
    /// </summary>
    private Task Handle(FunctionAdded ev) => HandlePouComponentAdded(ev.UniqueId, ev.Name, ev.Content.DisplayName 
        ,ev.Content.PluginUrn, ev.FileNames, PouType.Function);

    private Task Handle(FunctionBlockAdded ev) => HandlePouComponentAdded(ev.UniqueId, ev.Name, ev.Content.DisplayName 
        , ev.Content.PluginUrn, ev.FileNames, PouType.FunctionBlock);
    
    /// <summary>
    /// AddMultipleUartUsageDetected returns a new state, which replaces _sagaState so the events
    /// are kept for AllCommunicationsOpenedFromFile handling.
    /// </summary>
    private Task Handle(MultipleUartUsageDetected ev) => 
        Prelude.Some(_sagaState.AddMultipleUartUsageDetected(ev)).Tap(newSagaState => _sagaState = newSagaState).AsTask();

    /// <summary>
    /// Throws with the formatted TargetComponentNotFound message when the repository has no such
    /// component. File names are made absolute and passed to ComponentFileNames.ByCondition with
    /// the file-system existence check.
    /// </summary>
    private Task<(Component, ComponentFileNames)> GetComponent(string targetComponentId,
            FList<string> fileNames, string deviceTargetUId, Func<string, string> getAbsolutePath) =>
        _deviceTargetRepo.Ask<Component>(new LoadComponentById(targetComponentId, deviceTargetUId))
            .AsOption()
            .Match(component =>
                    (component,
                        ComponentFileNames.ByCondition(
                            fileNames.Select(getAbsolutePath), _fileSystemManager.ExistFile)),
                () => throw new InvalidOperationException(string.Format(Resources.TargetComponentNotFound,
                    targetComponentId)));

    /// <summary>
    /// Binds the path returned by GetFilePath once and combines every name with it. For example, if
    /// that path is "proj", then "main.st" becomes "proj/main.st", using the platform separator. A
    /// name that is already rooted is returned unchanged by Path.Combine.
    /// </summary>
    private static Func<string, string> GetAbsolutePath(SingleFileName projectFileName) =>
        Prelude.Some(projectFileName.GetFilePath())
            .Map(path => Prelude.Fun<string, string>(
                fileName => Path.Combine(path, fileName))).Unwrap();

    #region Aggregate Event Handlers

    /// <summary>
    /// Stores the event in saga state for OpenAddedPrograms, then announces the program on the bus.
    /// </summary>
    private Task Handle(ProgramAdded ev) =>
        Some(ev.Program)
            .Tap(_ => _sagaState = _sagaState.AddProgramAddedEvent(ev))
            .Tap(program => _messageBus.Send(new PouComponentAddedEvent(program.UniqueId, PouType.Program, program.Name, program.EditorInfo.DisplayName, program.EditorInfo.PluginUrn)));

    /// <summary>
    /// Invalid POUs are still announced, so they appear in the tree, and are then marked
    /// unavailable with the tooltip resources.
    /// </summary>
    private Task HandleInvalidPouComponentAdded(Guid componentUId, string instanceName, string displayName
        , Urn pluginUrn, PouType pouType) =>
        Some(Unit.Default)
            .Tap(_ => _messageBus.Send(new PouComponentAddedEvent(componentUId, pouType, instanceName, displayName, pluginUrn)))
            .Tap(_ => _messageBus.Send(new MarkComponentAsUnavailableCommand(componentUId, Resources.UnavailableComponentToolTipMessage,
                Resources.UnavailableComponentToolTipTitle)));
    /// <summary>
    /// The reply handler ignores success and marks the returned id unavailable on the other branch.
    /// The added event is sent before the open command, and the command passes an empty
    /// TargetComponent.
    /// </summary>
    private Task HandlePouComponentAdded(Guid componentUId, string instanceName, string displayName 
        , Urn pluginUrn, ComponentFileNames fileNames, PouType pouType) =>
        Some<Func<OpenComponentFromFileResult, Task>>(result => result.Handle(_ => Task.CompletedTask,
                uId => _messageBus.Send(new MarkComponentAsUnavailableCommand(uId, Resources.UnavailableComponentToolTipMessage,
                    Resources.UnavailableComponentToolTipTitle))))
            .Tap(_ => _messageBus.Send(new PouComponentAddedEvent(componentUId, pouType, instanceName, displayName, pluginUrn)))
            .Map(handler => _returnAddress.CreateHeader(_returnAddress.CreateSingleMessageChannel(handler)))
            .Tap(header => _messageBus.Send(new OpenComponentFromFileCommand(header,
                fileNames.GetFileNames().ToImmutableArray(),
                pluginUrn, componentUId, new TargetComponent("", []))));
    
    /// <summary>
    /// Sends the saga trigger down its error path.
    /// </summary>
    private Task HandleOpeningError(Exception c) => 
        _sagaState.Trigger.SignalError();
    

    /// <summary>
    /// The invalid handlers forward the component's id, name, display name and plugin URN with the
    /// matching PouType.
    /// </summary>
    private Task Handle(InvalidFunctionAdded ev) =>
        Some(ev.Function)
            .Tap(function => HandleInvalidPouComponentAdded(function.UniqueId, function.Name, 
                function.Content.DisplayName, function.Content.PluginUrn, PouType.Function));

    private Task Handle(InvalidFunctionBlockAdded ev) =>
        Some(ev.FunctionBlock)
            .Tap(functionBlock => HandleInvalidPouComponentAdded(functionBlock.UniqueId, functionBlock.Name,
                functionBlock.Content.DisplayName, functionBlock.Content.PluginUrn, PouType.FunctionBlock));

    private Task Handle(InvalidProgramAdded ev) =>
        Some(ev.Program)
            .Tap(program => HandleInvalidPouComponentAdded(program.UniqueId, program.Name,
                program.Content.DisplayName, program.Content.PluginUrn, PouType.Program));

    #endregion

    #region Project Error Handlers

    /// <summary>
    /// Sends the saga trigger down its error path.
    /// </summary>
    private Task HandleOpenProgramsError(Exception c) => _sagaState.Trigger.SignalError();
    
    /// <summary>
    /// With no recorded programs, the saga trigger is signalled at once. Otherwise an inner trigger
    /// counts one reply per program and signals the saga trigger once when all have arrived. A
    /// failed open first marks the component unavailable and then still signals, so one failure
    /// cannot stall the count. For example, three programs give one saga signal after the third
    /// reply.
    /// </summary>
    private Task OpenAddedPrograms() =>
        Prelude.Some(_sagaState.ProgramAddedEvents.Count())
            .Where(eventCount => eventCount > 0)
            .Match(eventCount =>
                    Prelude.Some(Trigger.CreateByCount(eventCount, () => _sagaState.Trigger.Signal()))
                        .Tap(trigger => _sagaState.ProgramAddedEvents.ForEach(ev =>
                            Prelude.Some(_returnAddress.CreateSingleMessageChannel<OpenComponentFromFileResult>(
                                    r => r.Handle(_ => trigger.Signal(), componentUId => _messageBus.Send(new MarkComponentAsUnavailableCommand(componentUId, Resources.UnavailableComponentToolTipMessage,
                                        Resources.UnavailableComponentToolTipTitle)).SelectMany(trigger.Signal))))
                                .Tap(channel => _messageBus.Send(new OpenComponentFromFileCommand(_returnAddress.CreateHeader(channel),
                                    ev.Program.FileNames.GetFileNames().ToImmutableArray(),
                                    ev.Program.EditorInfo.PluginUrn, ev.Program.UniqueId, new TargetComponent("", []))))))
                        .Ignore(),
                () => _sagaState.Trigger.Signal());
    
    #endregion
}
