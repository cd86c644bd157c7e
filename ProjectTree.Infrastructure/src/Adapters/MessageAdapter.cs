/*
 * Receives project-tree commands and queries, plus events from plugins and the configurator, and
 * hands each one to the coordinator, which runs it against a CompletionHeader. Most commands build
 * a context from their own fields, the coordinator's header and their result channel, create a
 * workflow from the matching factory and return its Start task. Removals of POU, task and
 * configurator device components share one generic path that configures a removal orchestrator
 * before starting it. Incoming events either become bus messages sent through _messageBus, with
 * the header completed afterwards, or are re-sent to the coordinator as new messages that the
 * constructor routes to injected agents.
 */
using AgentModel.Contract;
using AgentModel.Implementations;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using ConfigurationEditor.Messages.Events;
using FunctionalProgramming;
using MessageBus;
using MessageBus.MessageHeaders;
using JalmenexAlta.Messages.Commands;
using PluginsBridge.Messages.Events;
using ProjectTree.Application;
using ProjectTree.Application.ApplicationLayer;
using ProjectTree.Application.ApplicationLayer.ChangeFileNameByComponentNameSaga;
using ProjectTree.Application.ApplicationLayer.CreateNewComponentSaga;
using ProjectTree.Application.ApplicationLayer.CreateNewProjectSaga;
using ProjectTree.Application.ApplicationLayer.LinkProgramToTaskSaga;
using ProjectTree.Application.ApplicationLayer.OpenProjectSaga;
using ProjectTree.Application.ApplicationLayer.RemoveCommunicationComponentSaga;
using ProjectTree.Application.ApplicationLayer.SyncComponentNameSaga;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Messages.OnlineMode;
using ProjectTree.Messages;
using ProjectTree.Messages.Commands;
using ProjectTree.Messages.Query;
using ProjectTree.Messages.CommandResults;
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace ProjectTree.Infrastructure.Adapters
{
    /// <summary>
    /// Endpoint that holds every registration; its only override sends unhandled exceptions to the
    /// injected error agent.
    /// </summary>
    class MessageAdapter : MessageEndPoint
    {
        /// <summary>
        /// Receives the exceptions passed to UnhandledError.
        /// </summary>
        private readonly IAgent<Exception> _errorHandler;
        /// <summary>
        /// Bus used by the Handle overloads to publish project-tree updates.
        /// </summary>
        private readonly IMessageBus _messageBus;
        /// <summary>
        /// Kept as a field because Handle&lt;T&gt; creates a new removal orchestrator for each
        /// command, long after the constructor has returned.
        /// </summary>
        private readonly IRemoveComponentOrchestratorFactory _removeComponentOrchestratorFactory;

        /// <summary>
        /// All routes are wired here. The other agents and factories are not stored; only the
        /// lambdas below capture them, so only the three fields and those closures outlive
        /// construction.
        /// </summary>
        public MessageAdapter(IAgent<Exception> errorHandler,
            IAgent<LogMessage> logAgent,
            IMessageBus messageBus,
            [InjectAgent(InjectingAgentType.BuildProjectService)]IAgent buildProjectService,
            [InjectAgent(InjectingAgentType.WriteProjectToDeviceService)]IAgent writeProjectToDeviceService,
            [InjectAgent(InjectingAgentType.LoadTargetsService)]IAgent loadTargetsService,
            [InjectAgent(InjectingAgentType.StartDevicePollingService)]IAgent startDevicePollingService,
            [InjectAgent(InjectingAgentType.EnableOnlineModeService)]IAgent enableOnlineModeService,
            IAddNewProjectComponentOrchestratorFactory addNewProjectComponentService,
            IAgent<ProgramsLinkedToTask> programsLinkedToTaskHandler,
            IAgent<ProgramUnlinkedFromTask> programUnlinkedFromTaskHandler,
            IAgent<ProgramLinkOrderChanged> programLinkOrderChangedHandler,
            IMessageDispatcherWithConfirmation coordinator,
            [InjectAgent(InjectingAgentType.AddConfiguratorDeviceComponent)]IAgent addConfiguratorDevice,
            IRemoveComponentOrchestratorFactory removeComponentOrchestratorFactory,
            IOpenProjectOrchestratorFactory openProjectOrchestratorFactory,
            IImportTagsOrchestratorFactory importTagsOrchestratorFactory,
            IRenameComponentServiceFactory renameComponentServiceFactory,
            IRollbackComponentChangesFactory rollbackComponentChangesFactory,
            ILinkProgramsToTaskOrchestratorFactory linkProgramsToTaskOrchestratorFactory,
            ISyncComponentNameOrchestratorFactory syncComponentNameOrchestratorFactory,
            IChangeFileNameByComponentNameOrchestratorFactory changeFileNameByComponentNameOrchestratorFactory,
            IUnlinkProgramFromTaskOrchestratorFactory unlinkProgramFromTaskOrchestratorFactory,
            IRemoveCommunicationComponentOrchestratorFactory removeCommunicationComponentOrchestratorFactory,
            ICreateNewProjectOrchestratorFactory createNewProjectOrchestratorFactory,
            IResetServiceFactory resetServiceFactory,
            ISaveProjectServiceFactory saveProjectServiceFactory,
            ICheckComponentAddingPossibilityService checkComponentAddingPossibilityService)
        {
            _errorHandler = errorHandler;
            _messageBus = messageBus;
            _removeComponentOrchestratorFactory = removeComponentOrchestratorFactory;          

            // Event registrations come first. Some of these events re-send ProgramsLinkedToTask,
            // ConnectionSettingsApplied, AddNewConfiguratorDevice and others, which the
            // coordinator handlers at the end of the constructor deliver to agents.
            RegisterAltaEvents(coordinator);
            RegisterConfiguratorV2Events(coordinator);

            // POU and task removals share Handle<T>. The second argument to Forward is an
            // immutable array of the component UIds the work concerns; AsImmutableArray wraps the
            // new array without copying it.
            RegisterCommandHandler<RemovePouComponentCommand>(c => coordinator.Forward(Handle(c), ImmutableCollectionsMarshal.AsImmutableArray(new[] { c.ComponentUId })));
            RegisterCommandHandler<RemoveTaskComponentCommand>(c => coordinator.Forward(Handle(c), ImmutableCollectionsMarshal.AsImmutableArray(new[] { c.ComponentUId })));

            // Unlike the neighbouring removals, this one passes no component UIds to Forward. Both
            // the coordinator's header and the command's result channel go into the context.
            RegisterCommandHandler<RemoveCommunicationComponentCommand>(c =>
                coordinator.Forward(header => removeCommunicationComponentOrchestratorFactory.Create(new RemoveCommunicationComponentContext(c.ComponentUId,
                                                                                                                                              header,
                                                                                                                                              c.PluginUrn,
                                                                                                                                              c.DeviceComponentUId,
                                                                                                                                              c.Header.ResultChannel)).Start()));

            // Keyed by the task component UId rather than by the program. Execution order and
            // program name are passed through to the context.
            RegisterCommandHandler<RemoveProgramLinkFromTaskCommand>(c =>
                coordinator.Forward(header => unlinkProgramFromTaskOrchestratorFactory.Create(new UnlinkProgramFromTaskContext(c.TaskComponentUId, c.ProgramExecutionOrder, c.ProgramName, c.Header.ResultChannel, header)).Start(),
                                                                                              ImmutableCollectionsMarshal.AsImmutableArray(new[] { c.TaskComponentUId })));

            // Configurator device removal takes the same generic removal path as POU and task
            // removal, but it is forwarded without component UIds.
            RegisterCommandHandler<RemoveConfiguratorDeviceCommand>(c => coordinator.Forward(Handle<RemoveConfiguratorDeviceCommand>(c)));

            // Import passes the command's whole header alongside the coordinator's header, where
            // most other handlers pass only its result channel.
            RegisterCommandHandler<ImportTagsCommand>(c => coordinator.Forward(header => importTagsOrchestratorFactory.Create(c.TagsSourceComponentUId,
                                                                                                                              c.SlaveDeviceComponentUId,
                                                                                                                              c.PluginUrn,
                                                                                                                              header,
                                                                                                                              c.Header).Start()));

            // Opening a project takes the file name and IDE version from the command and gives
            // Forward no component UIds.
            RegisterCommandHandler<OpenProjectFromFileCommand>(c => coordinator.Forward(header => openProjectOrchestratorFactory.Create(
                new ProjectContext(header, c.FileName, c.Header.ResultChannel, c.AltaIdeVersion)).Start()));

            RegisterCommandHandler<RollbackComponentChangesCommand>(c => coordinator.Forward(header =>
                rollbackComponentChangesFactory.Create(
                            c.ComponentUid,
                            c.PluginUrn,
                            c.Header.ResultChannel,
                            header).Start(),
                        ImmutableCollectionsMarshal.AsImmutableArray(new[] { c.ComponentUid })));

            // LinkContext carries the task, the execution order, the program instance names and
            // the result channel. The coordinator header goes to Create as a separate argument,
            // not inside the context.
            RegisterCommandHandler<AddProgramLinksToTaskCommand>(c => coordinator.Forward(header =>
                linkProgramsToTaskOrchestratorFactory.Create(
                    new LinkContext(
                        c.TaskComponentUId,
                        c.ProgramExecutionOrder,
                        c.ProgramInstanceNames,
                        c.Header.ResultChannel), header).Start()));


            // Sync and file-rename contexts take the command's full header, and the coordinator
            // header is a second argument to Create.
            RegisterCommandHandler<SyncComponentNameCommand>(c => coordinator.Forward(header => syncComponentNameOrchestratorFactory.Create(new SyncContext(c.ComponentUId, c.NewName, c.PluginUrn, c.Header), header).Start()
                ));

            RegisterCommandHandler<ChangeFileNameByComponentNameCommand>(c => coordinator.Forward(header =>
                changeFileNameByComponentNameOrchestratorFactory.Create(
                    new ChangeFileNameContext(c.ComponentUid, c.PluginUrn, c.Header), header)
                    .Start()
                ));

            // Three fresh Guids are generated on every call, so each created project gets new UIds
            // for those slots, while the project UId itself comes from the command.
            RegisterCommandHandler<CreateNewProjectCommand>(c =>
                coordinator.Forward(
                    header => createNewProjectOrchestratorFactory.Create(
                        new CreateNewProjectContext(c.NewProjectUId, Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), c.DeviceTargetUniqueId, c.ProjectFileName, c.ModificationName, c.Authors, c.AltaIdeVersion, header, c.Header.ResultChannel))
                        .Start()));

            // Keyed by both the new component and its parent, so the work is tied to both UIds it
            // touches.
            RegisterCommandHandler<AddNewComponentCommand>(c =>
                coordinator.Forward(
                    header => addNewProjectComponentService
                        .Create(new AddNewComponentContext(c.NewComponentUId, c.DeviceComponentUId, c.TargetComponentId,
                            c.InstanceName, c.ParentComponentUId, header, c.Header.ResultChannel))
                        .Start(), ImmutableCollectionsMarshal.AsImmutableArray(new[] { c.NewComponentUId, c.ParentComponentUId })));
            // A non-empty namespace identifier in the plugin URN selects the extension rename
            // path, and an empty one falls through to the plugin path. Both paths receive the same
            // arguments and are keyed by the renamed component.
            RegisterCommandHandler<RenameComponentCommand>(c =>
                coordinator.Forward(
                    header =>
                    {
                        if (!c.PluginUrn.NamespaceIdentifier.IsEmpty)
                            return renameComponentServiceFactory
                                .CreateForExtension(c.ComponentUId, c.NewName, c.PluginUrn, c.Header.ResultChannel, header)
                                .Start();

                        return renameComponentServiceFactory
                                .CreateForPlugin(c.ComponentUId, c.NewName, c.PluginUrn, c.Header.ResultChannel, header)
                                .Start();
                    },
                    ImmutableCollectionsMarshal.AsImmutableArray(new[] { c.ComponentUId })));
            // Reset and save carry only the result channel and header and name no component, so no
            // UIds are passed.
            RegisterCommandHandler<ResetCommand>(c =>
                coordinator.Forward(
                    header => resetServiceFactory
                        .Create(new ResetServiceContext(c.Header.ResultChannel, header))
                        .Start()));

            RegisterCommandHandler<SaveProjectCommand>(c =>
                coordinator.Forward(
                    header => saveProjectServiceFactory.Create(new SaveProjectContext(header, c.Header.ResultChannel)).Start()));

            // Queries use the parameterless Forward overload: the check receives no
            // CompletionHeader and answers on the query's result channel.
            RegisterCommandHandler<CanAddComponentQuery>(query => coordinator.Forward(() =>
                checkComponentAddingPossibilityService.Check(query.ParentComponentUId, query.TargetComponentId, query.Header.ResultChannel)));

            RegisterCommandHandler<CanLinkProgramsToTaskQuery>(query => coordinator.Forward(() =>
                checkComponentAddingPossibilityService.CheckProgramLinking(query.TaskComponentUId, query.ProgramCount, query.Header.ResultChannel)));


            // Catch-all for any other Command, registered after the specific handlers. It is
            // translated and passed to the coordinator with Send rather than Forward, so no
            // CompletionHeader function is built for it.
            RegisterCommandHandler<Command>(c => coordinator.Send(Translator.From(c)));

            // Messages produced by translation or by the event handlers are delivered to the
            // injected agents; these four registrations take no key selector.
            coordinator.RegisterHandler<WriteToDevice>(writeProjectToDeviceService.Send);
            coordinator.RegisterHandler<BuildProject>(buildProjectService.Send);
            coordinator.RegisterHandler<LoadTargets>(loadTargetsService.Send);
            coordinator.RegisterHandler<ConnectionSettingsApplied>(startDevicePollingService.Send);

            // Link changes are keyed by the message's task component UId, the same key used by the
            // commands that edit that task's links.
            coordinator.RegisterHandler<ProgramsLinkedToTask>(programsLinkedToTaskHandler.Send, ev => ImmutableCollectionsMarshal.AsImmutableArray(new[] { ev.TaskComponentUId }));
            coordinator.RegisterHandler<ProgramUnlinkedFromTask>(programUnlinkedFromTaskHandler.Send, ev => ImmutableCollectionsMarshal.AsImmutableArray(new[] { ev.TaskComponentUId }));
            coordinator.RegisterHandler<ProgramLinkOrderChanged>(programLinkOrderChangedHandler.Send, ev => ImmutableCollectionsMarshal.AsImmutableArray(new[] { ev.TaskComponentUId }));
            coordinator.RegisterHandler<EnableOnlineMode>(enableOnlineModeService.Send);
          
            // Keyed by the DeviceComponentUId of the message built in
            // RegisterConfiguratorV2Events.
            coordinator.RegisterHandler<AddNewConfiguratorDevice>(addConfiguratorDevice.Send, c => ImmutableCollectionsMarshal.AsImmutableArray(new[] { c.DeviceComponentUId }));
        }

        /// <summary>
        /// Events that need a bus update are forwarded through a Handle overload and keyed by their
        /// component or task UId. The last four are instead re-sent as coordinator messages with a
        /// new CompletionHeader and are handled by the registrations in the constructor.
        /// </summary>
        private void RegisterAltaEvents(IMessageDispatcherWithConfirmation messageDispatcher)
        {
            RegisterEventHandler<ProgramLinkBecomeValidEvent>(e => messageDispatcher.Forward(Handle(e), ImmutableCollectionsMarshal.AsImmutableArray(new[] { e.TaskComponentUId })));
            RegisterEventHandler<ComponentErrorFixedEvent>(e => messageDispatcher.Forward(Handle(e), ImmutableCollectionsMarshal.AsImmutableArray(new[] { e.ComponentUId })));
            RegisterEventHandler<ProgramLinkBecameInvalidEvent>(e => messageDispatcher.Forward(Handle(e), ImmutableCollectionsMarshal.AsImmutableArray(new[] { e.TaskComponentUId })));
            RegisterEventHandler<ComponentErrorDetectedEvent>(e => messageDispatcher.Forward(Handle(e), ImmutableCollectionsMarshal.AsImmutableArray(new[] { e.ComponentUId })));
            RegisterEventHandler<ComponentBecameUnavailableEvent>(e => messageDispatcher.Forward(Handle(e), ImmutableCollectionsMarshal.AsImmutableArray(new[] { e.ComponentUId })));
            RegisterEventHandler<NameMismatchWithFileNameDetectedEvent>(e => messageDispatcher.Forward(Handle(e), ImmutableCollectionsMarshal.AsImmutableArray(new[] { e.ComponentUId })));
            RegisterEventHandler<NameMismatchWithFileNameFixedEvent>(e => messageDispatcher.Forward(Handle(e), ImmutableCollectionsMarshal.AsImmutableArray(new[] { e.ComponentUId })));
            // ProgramsLinkedToTaskEvent becomes ProgramsLinkedToTask, which the constructor routes
            // to programsLinkedToTaskHandler keyed by the task UId. The next two lines work the
            // same way for unlinking and reordering.
            RegisterEventHandler<ProgramsLinkedToTaskEvent>(e => messageDispatcher.Send(new ProgramsLinkedToTask(new CompletionHeader(), e.TaskComponentUId, e.ProgramExecutionOrders, e.ProgramNames)));
            RegisterEventHandler<ProgramUnlinkedFromTaskEvent>(e => messageDispatcher.Send(new ProgramUnlinkedFromTask(new CompletionHeader(), e.TaskComponentUId, e.ProgramExecutionOrder, e.ProgramName)));
            RegisterEventHandler<ProgramLinkOrderChangedEvent>(e => messageDispatcher.Send(new ProgramLinkOrderChanged(new CompletionHeader(), e.TaskComponentUId, e.ProgramName, e.OldOrder, e.NewOrder)));
            // The login, password, IP address, port and component UId are copied into
            // ConnectionSettingsApplied, which the constructor routes to
            // startDevicePollingService.
            RegisterEventHandler<ConnectionSettingsAppliedEvent>(e => messageDispatcher.Send(new ConnectionSettingsApplied(new CompletionHeader(), e.Login, e.Password, e.IpAddress, e.Port, e.ConnectionSettingsComponentUId)));
        }

        private void RegisterConfiguratorV2Events(IMessageDispatcherWithConfirmation messageDispatcher)
        {
            // Each device request gets a newly generated Guid in its message, and the resulting
            // AddNewConfiguratorDevice is handled by the addConfiguratorDevice agent.
            RegisterEventHandler<AddDeviceRequestCreatedEvent>(e => messageDispatcher.Send(new AddNewConfiguratorDevice(new CompletionHeader(), e.DeviceName, Guid.NewGuid())));
        }

        /// <summary>
        /// Each Handle overload returns a deferred function. Nothing is sent until the coordinator
        /// calls it with a header, and header.Complete is chained with Then after the bus send.
        /// </summary>
        private Func<CompletionHeader, Task> Handle(ComponentBecameUnavailableEvent ev)
        {
            // Marks the component as unavailable and attaches a tooltip message and title taken
            // from the application's resources.
            return header => _messageBus
                .Send(new MarkComponentAsUnavailableCommand(ev.ComponentUId, Application.Properties.Resources.UnavailableComponentToolTipMessage, Application.Properties.Resources.UnavailableComponentToolTipTitle))
                .Then(header.Complete);
        }

        private Func<CompletionHeader, Task> Handle(ProgramLinkBecomeValidEvent ev)
        {
            // Re-published as the event type of the same name qualified with Messages.Events,
            // which the qualification keeps apart from the incoming event.
            return header => _messageBus
                .Send(new Messages.Events.ProgramLinkBecomeValidEvent(ev.TaskComponentUId, ev.Order, ev.ProgramName, ev.Image))
                .Then(header.Complete);
        }

        private Func<CompletionHeader, Task> Handle(ProgramLinkBecameInvalidEvent ev)
        {
            return header => _messageBus
                .Send(new UpdateProgramLinkErrorCommand(ev.TaskComponentUId, ev.ProgramExecutionOrder, ev.ErrorMessage, ev.ErrorTitle, ev.ProgramName, ev.Image))
                .Then(header.Complete);
        }

        private Func<CompletionHeader, Task> Handle(ComponentErrorFixedEvent ev)
        {
            // Fixed and detected errors use the AsFixed and WithError factories of a single
            // command type rather than two separate commands.
            return header => _messageBus
                .Send(UpdateProjectComponentErrorCommand.AsFixed(ev.ComponentUId))
                .Then(header.Complete);
        }

        private Func<CompletionHeader, Task> Handle(ComponentErrorDetectedEvent ev)
        {
            return header => _messageBus
                .Send(UpdateProjectComponentErrorCommand.WithError(ev.ComponentUId))
                .Then(header.Complete);
        }

        private Func<CompletionHeader, Task> Handle(NameMismatchWithFileNameDetectedEvent ev)
        {
            return header => _messageBus
                .Send(new Messages.Events.NameMismatchWithFileNameDetectedEvent(ev.ComponentUId, ev.ComponentName, ev.FileName))
                .Then(header.Complete);
        }

        private Func<CompletionHeader, Task> Handle(NameMismatchWithFileNameFixedEvent ev)
        {
            return header => _messageBus
                .Send(new Messages.Events.NameMismatchWithFileNameFixedEvent(ev.ComponentUId))
                .Then(header.Complete);
        }
        /// <summary>
        /// Exceptions that no route handles are handed to the error agent, and the returned task is
        /// the one from its Send.
        /// </summary>
        public override Task UnhandledError(Exception exception) => _errorHandler.Send(exception);

        /// <summary>
        /// Shared by POU, task and configurator device removal; a new orchestrator is created from
        /// the coordinator's header on every call.
        /// </summary>
        private Func<CompletionHeader, Task> Handle<T>(T command) where T: Command
        {
            // Peek passes the orchestrator on after sending it the translated configure command,
            // so Start runs on the same orchestrator that has already received that command.
            return header =>
            // function Complete should not be called here, 
            // because the task from the orchestrator is run by function Start.
            // Also in this situation @header argument is needed just for orchestrator constructions,
            // orchestrator's algorithm does not need this argument.
                Task.CompletedTask
                    .Then(() => _removeComponentOrchestratorFactory.Create(header))
                    .Peek(orchestrator => orchestrator.Send(Translator.ToConfigureCommand(command)))
                    .Then(orchestrator => orchestrator.Start());
        }
    }
}
