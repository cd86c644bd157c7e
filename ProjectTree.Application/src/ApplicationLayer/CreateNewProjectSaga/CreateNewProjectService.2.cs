/*
 * Creates a new project in two message-driven stages. Handling CreateNewProject loads the device
 * target and asks the device plugin and the connection settings plugin to create their components
 * at the same time. A trigger fed by both replies then sends this agent a ContinueCreateProject,
 * but only if the device reply succeeded. Handling ContinueCreateProject builds the Project
 * aggregate from the target, stores it with handlers that republish its domain events on the
 * message bus, has the task manager plugin create its component, and serializes a snapshot. State
 * passes between the stages only inside the ContinueCreateProject message.
 */
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using MessageBus;
using MessageBus.MessageHeaders;
using JalmenexAlta.Messages.Commands;
using PluginsBridge.Messages;
using PluginsBridge.Messages.Commands;
using PluginsBridge.Messages.CommandResults;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.Project.Commands;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Messages.DeviceTargetRepository;
using ProjectTree.Application.Messages.ProjectRepository;
using ProjectTree.Application.Messages.ProjectSerializer;
using ProjectTree.Messages.Events;
using System.Collections.Immutable;
using System.Runtime.InteropServices;

namespace ProjectTree.Application.ApplicationLayer.CreateNewProjectSaga
{
    /// <summary>
    /// Agent whose fields are all dependencies set once in the constructor; the only mutable state
    /// is the variable captured inside the first handler.
    /// </summary>
    internal class CreateNewProjectService : BaseAgent
    {
        private readonly IAgent<Exception> _errorHandler;
        private readonly IRepositoryAgent<Project> _projectRepository;
        private readonly IRepositoryAgent<DeviceTarget> _deviceTargetRepository;
        private readonly IMessageBus _messageBus;
        private readonly IDomainHandlers _domainHandlers;
        /// <summary>
        /// Builds reply headers around single-message channels, so each command sent below carries
        /// the callback that handles its own result.
        /// </summary>
        private readonly IReturnAddress _returnAddress;
        private readonly CreatePouComponentService _createPouComponentService;
        private readonly CreateTaskManagerComponentService _createTaskManagerComponentService;
        private readonly IDomainEventHandler<PouAdded> _pouAddedEventHandler;
        private readonly ITaskManagerAddedEventHandler _taskManagerAddedEventHandler;
        /// <summary>
        /// Injected through InjectAgent with the Serializer type; the second stage sends it the
        /// project snapshot to write.
        /// </summary>
        private readonly IAgent _serializer;
        private readonly ICreatePortService _createPortService;

        public CreateNewProjectService(
            IAgent<Exception> errorHandler,
            IAgent<LogMessage> logAgent,
            IRepositoryAgent<Project> projectRepo,
            IRepositoryAgent<DeviceTarget> deviceTargetRepository,
            IMessageBus messageBus,
            IDomainHandlers domainHandlers,
            [InjectAgent(InjectingAgentType.Serializer)] IAgent serializer,
            IReturnAddress returnAddress,
            CreatePouComponentService createPouComponentService,
            CreateTaskManagerComponentService createTaskManagerComponentService,
            IDomainEventHandler<PouAdded> pouAddedEventHandler,
            ITaskManagerAddedEventHandler taskManagerAddedEventHandler,
            ICreatePortService createPortService)
            : base(errorHandler, logAgent)
        {
            _errorHandler = errorHandler;
            _projectRepository = projectRepo;
            _messageBus = messageBus;
            _domainHandlers = domainHandlers;
            _serializer = serializer;
            _returnAddress = returnAddress;
            _createPouComponentService = createPouComponentService;
            _createTaskManagerComponentService = createTaskManagerComponentService;
            _pouAddedEventHandler = pouAddedEventHandler;
            _taskManagerAddedEventHandler = taskManagerAddedEventHandler;
            _createPortService = createPortService;
            _deviceTargetRepository = deviceTargetRepository;
            // Both overloads are named Handle; the generic argument picks the overload for each
            // message type. Registration comes after every field is assigned, so the handlers can
            // use all dependencies.
            RegisterHandler<CreateNewProject>(Handle);
            RegisterHandler<ContinueCreateProject>(Handle);
        }

        /// <summary>
        /// Stage one. Each missing input throws InvalidOperationException: the target, its settings
        /// component for the modification name, or a directory part of the project file name. For
        /// example, "C:\Projects\Demo.proj" gives the directory "C:\Projects", while a bare root
        /// path gives null and throws.
        /// </summary>
        private Task Handle(CreateNewProject command)
        {
            // Shared between the device reply callback and the trigger action. It stays None
            // unless the device plugin reports success, and the action checks it before sending
            // the continuation.
            Option<FList<string>> deviceFileNames = Prelude.None;

            // The chain builds a tuple: the target, the settings component id, fresh GUIDs for the
            // device and the connection settings, the project directory, and a one-item list
            // holding the connection settings file name derived from that directory. The trigger
            // is created with a count of 2, one for each reply below that calls Signal. The two
            // create commands are sent together through Task.WhenAll. The connection settings
            // reply signals whatever its outcome, so only the device reply decides whether the
            // project continues.
            return _deviceTargetRepository
                .Ask(new LoadDeviceTargetByUniqueId(command.DeviceTargetUniqueId))
                .AsOption()
                .IfNone(() => throw new InvalidOperationException())
                .Map(target => (Target: target,
                    SettingsComponentId: target.FindSettingsComponentIdBy(command.ModificationName)
                            .GetOrElse(() => throw new InvalidOperationException()),
                    DeviceUId: Guid.NewGuid(),
                    ConnectionSettingsUId: Guid.NewGuid(),
                    ProjectDirectory: Path.GetDirectoryName(command.ProjectFileName) ?? throw new InvalidOperationException()))
                .Map(tuple =>
                    tuple.Append(FList<string>.Empty.Add(PathExtensions.CreateConnectionSettingsFileName(tuple.ProjectDirectory,
                        Properties.Resources.DeviceComponentDefaultInstanceName))))
                .Tap(tuple => tuple.Apply((target, settingComponentId, deviceUId, connectionSettingsUId, projectDirectory,
                    connectionSettingsFileNames) => Prelude.Some(Trigger.CreateByCount(2, () =>
                        deviceFileNames
                            .Map(deviceFiles => new ContinueCreateProject(deviceFiles, connectionSettingsFileNames, deviceUId, command.ProjectFileName, command.DeviceTargetUniqueId, command.ModificationName, command.Header, connectionSettingsUId))
                            .Tap(continueCommand => Send(continueCommand))))
                    .Tap(trigger => Task.WhenAll(
                        new Task[]
                        {
                            _messageBus.Send(new CreateComponentCommand(
                                _returnAddress.CreateHeader(_returnAddress
                                    .CreateSingleMessageChannel<CreateComponentResult>(result => result.Handle(
                                        (c, fileNames) =>
                                        {
                                            // Success branch of the device reply; fileNames are
                                            // the settings files the device plugin created, later
                                            // passed on as SettingsFileNames.
                                            return Prelude.Some(Unit.Default)
                                                .Tap(_ =>
                                                {
                                                    // Assigned before signalling. If this is the second
                                                    // signal, the trigger action must already see Some,
                                                    // or the continuation would be lost.
                                                    deviceFileNames = fileNames.ToFList();
                                                })
                                                .Tap(async _ =>
                                                {
                                                    // Counts this reply towards the trigger's two
                                                    // signals.
                                                    await trigger.Signal();
                                                });
                                        },
                                        _ =>
                                        {
                                            // The device could not be created, so the project
                                            // creation is reported as failed and ended.
                                            _errorHandler.Send(new InvalidOperationException("Device component creation failed."));
                                            _messageBus.Send(new ProjectCreationEndedEvent());
                                            // The trigger still receives its signal so the count
                                            // is consumed. Because deviceFileNames is still None,
                                            // the action sends no ContinueCreateProject.
                                            return trigger.Signal();
                                        }))),
                                DeviceComponent.PluginUrn,
                                Properties.Resources.DeviceComponentDefaultInstanceName,
                                deviceUId,
                                projectDirectory,
                                [
                                    Translator.ToDeviceTargetComponent(target.FindComponentById(settingComponentId)
                                            .Match(
                                                component => component,
                                                () => throw new InvalidOperationException()),
                                        target)
                                ]
                            )),
                            _messageBus.Send(new CreateComponentByFileNamesCommand(
                                _returnAddress.CreateHeader(_returnAddress
                                    .CreateSingleMessageChannel<CreateComponentByFileNamesResult>(
                                        _ => trigger.Signal())),
                                DeviceComponent.ConnectionSettingsPluginUrn,
                                connectionSettingsUId,
                                [..connectionSettingsFileNames.ToList()]))
                        }))));
        }

        /// <summary>
        /// Republishes a communications domain event as a ComponentAddedEvent, translating each
        /// connectable component. A MaxCount of Some(4) becomes 4, and None becomes null.
        /// </summary>
        private Func<CommunicationsAdded, Task> HandleCommunicationsAdded() => ev =>
            _messageBus.Send(new ComponentAddedEvent(new ProjectTree.Messages.CommunicationsComponent(
                ev.ComponentUId,
                ev.InstanceName,
                ev.DeviceUId,
                [..ev.ConnectableComponents.Select(Translator.To).ToList()],
                ev.MaxCount.Match(i => (int?)i, () => null))));

        /// <summary>
        /// Returns a handler that closes over the device id, name and modification name, because
        /// the DeviceAdded event supplies only the connection settings id.
        /// </summary>
        private Func<DeviceAdded, Task> HandleDeviceAdded(Guid deviceUId, string name, string modificationName) =>
            ev =>
                _messageBus.Send(
                    new DeviceAddedEvent(
                        deviceUId: deviceUId,
                        name: name,
                        modificationName: modificationName,
                        DeviceComponent.PluginUrn,
                        DeviceComponent.ConnectionSettingsPluginUrn,
                        ev.Device.ConnectionSettings.UniqueId));

        /// <summary>
        /// Stage two. It loads the target again by id and throws if the target or its settings
        /// component is missing. It builds the project and then, in order, sends it to the
        /// repository with event handlers, asks the task manager plugin to create its component,
        /// and serializes a snapshot whose completion callback publishes ProjectSavedEvent.
        /// </summary>
        private Task Handle(ContinueCreateProject command) =>
            _deviceTargetRepository
                .Ask(new LoadDeviceTargetByUniqueId(command.DeviceTargetId))
                .AsOption()
                .Match(target =>
                    {
                        // Looked up again from the modification name, since stage one sends only
                        // the name and not the id.
                        var optionSettingsComponentId = target.FindSettingsComponentIdBy(command.ModificationName);
                        return optionSettingsComponentId.Match(
                            settingsComponentId =>
                            {
                                // The project gets a new GUID. Its metadata holds the file name,
                                // the device target id and the target version, and a separate list
                                // holds the target's TargetUniqueId. The following steps then
                                // execute domain commands on it in a fixed order: device, POU,
                                // task manager, communications.
                                var result =
                                    Prelude.Ok(new Project(
                                            Guid.NewGuid(),
                                            new MetaData(
                                                new SingleFileName(command.ProjectFileName),
                                                FList<string>.Empty.AddFirst(command.DeviceTargetId),
                                                FList<string>.Empty.AddFirst(target.Metadata.Version)),
                                            FList<string>.Empty.AddFirst(target.Metadata.TargetUniqueId)))
                                        .Tap(project => target.FindVisualConnectorByType<DeviceVisualConnector>()
                                            .AsOption()
                                            .Tap(visualConnector =>
                                            {
                                                // Adds the device under the id and file names
                                                // created in stage one, with a nested connection
                                                // settings component. A target without a
                                                // DeviceVisualConnector throws through OrElse.
                                                project.Execute(new AddDevice(
                                                    new DeviceComponent(
                                                        command.DeviceComponentUId,
                                                        ComponentFileNames.From(command.SettingsFileNames.ToList()),
                                                        Properties.Resources.DeviceComponentDefaultInstanceName,
                                                        command.ModificationName,
                                                        new ConnectionSettingsComponent(
                                                            command.ConnectionSettingsUId,
                                                            "ConnectionSettings",
                                                            ComponentFileNames.From(command.ConnectionSettingsFileNames.ToList())),
                                                        settingsComponentId,
                                                        command.ModificationName,
                                                        target.UniqueId,
                                                        visualConnector.DeviceConnectorId)));
                                            })
                                            .OrElse(() => throw new InvalidOperationException()))
                                        .Tap(project =>
                                        {
                                            // The POU is attached to the device by its component
                                            // id and is built from the target.
                                            project.Execute(new AddPou(command.DeviceComponentUId,
                                                _createPouComponentService.CreateByDeviceTarget(target)));
                                        })
                                        .Map(project => (Project: project, UId: Guid.NewGuid()))
                                        .Tap(tuple =>
                                        {
                                            // The GUID paired with the project serves as the task
                                            // manager id. It is reused as Item2 in the plugin
                                            // command below, so the domain component and the
                                            // plugin component share one id.
                                            var taskManager =
                                                _createTaskManagerComponentService.CreateByDeviceTarget(target,
                                                    tuple.UId);

                                            // Attaches the task manager to the same device
                                            // component as the POU.
                                            tuple.Project.Execute(new AddTaskManager(command.DeviceComponentUId,
                                                taskManager));
                                        })
                                        .Tap(tuple =>
                                        {
                                            // A target without a CommunicationVisualConnector
                                            // throws, as the device connector check does.
                                            target.FindVisualConnectorByType<CommunicationVisualConnector>()
                                                .AsOption()
                                                .Match(
                                                    visualConnector =>
                                                    {
                                                        // The communications port is created from the
                                                        // connector id and the target, and the connector id
                                                        // is also stored on the component.
                                                        tuple.Project.Execute(
                                                            new AddCommunication(
                                                                command.DeviceComponentUId,
                                                                new CommunicationsComponent(
                                                                    Guid.NewGuid(),
                                                                    Properties.Resources
                                                                        .CommunicationComponentInstanceName,
                                                                    new ProjectComponentPort(
                                                                        _createPortService
                                                                            .CreateByConnectorId
                                                                            <
                                                                                NewProjectComponent,
                                                                                NewProjectComponentSnapshot>(
                                                                                visualConnector.ConnectorId,
                                                                                target)),
                                                                    visualConnector.ConnectorId)));
                                                    }
                                                    ,
                                                    () => throw new InvalidOperationException());
                                        });

                                // Ok of a tuple; the following taps read Item1 as the project and
                                // Item2 as the task manager id.
                                return result;
                            },
                            () => throw new InvalidOperationException());
                    }
                    , () => throw new InvalidOperationException())
                .Tap(tuple =>
                    _projectRepository.Send(
                        new CreateProject(
                            tuple.Item1,
                            _domainHandlers
                                .RegisterHandler<ProjectStored>(ev =>
                                    Prelude.Some(Unit.Default)
                                        .Tap(async _ =>
                                        {
                                            // The two events are sent one after another in
                                            // separate async taps. The taps are not awaited
                                            // together, so only their start order is fixed, not
                                            // the order in which they complete.
                                            await _messageBus.Send(new ProjectCreatedEvent(
                                                ev.ProjectUId,
                                                ev.FileName,
                                                FList<string>.Empty.Add(ev.ProjectDeviceTargetUId)));
                                        })
                                        .Tap(async _ =>
                                        {
                                            await _messageBus.Send(new ProjectCreationEndedEvent());
                                        })
                                )
                                .AddHandler(HandleDeviceAdded(
                                    command.DeviceComponentUId,
                                    Properties.Resources.DeviceComponentDefaultInstanceName,
                                    command.ModificationName), _domainHandlers)
                                .AddHandler<PouAdded>(_pouAddedEventHandler.Handle, _domainHandlers)
                                .AddHandler(_taskManagerAddedEventHandler.Handle(), _domainHandlers)
                                .AddHandler(HandleCommunicationsAdded(), _domainHandlers))))
                .Tap(tuple =>
                {
                    // A successful task manager creation is ignored; on failure the component with
                    // the returned id is marked unavailable with a tooltip message and title.
                    var returnAddress = _returnAddress
                        .CreateHeader(
                            _returnAddress.CreateSingleMessageChannel<CreateComponentResult>(result =>
                                result.Handle(
                                    (c, _) => Task.CompletedTask,
                                    componentUId => _messageBus.Send(
                                        new MarkComponentAsUnavailableCommand(componentUId,
                                            Properties.Resources.UnavailableComponentToolTipMessage,
                                            Properties.Resources.UnavailableComponentToolTipTitle)))));

                    // Requests the task manager plugin component under the id already used in the
                    // domain, with an empty directory and a single target component built from an
                    // empty string and an empty list.
                    return _messageBus.Send(
                        new CreateComponentCommand(
                            returnAddress,
                            TaskManagerComponent.PluginUrn,
                            Properties.Resources.TaskManagerComponentInstanceName,
                            tuple.Item2,
                            string.Empty,
                            [
                                new TargetComponent(string.Empty, [])
                            ]));
                })
                .Tap(tuple =>
                    _serializer.Send(new Serialize(tuple.Item1.CreateSnapshot(),
                        () => _messageBus.Send(new ProjectSavedEvent()))));
    }
}
