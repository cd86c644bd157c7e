/*
 * Connects external plugin events and outgoing commands to the project tree's internal message
 * dispatcher, and routes each internal message to the agent that services it. Each external event
 * registered on the endpoint is handled in one of two ways: it is rebuilt as an internal message
 * with a fresh CompletionHeader, or it is wrapped in ForwardEvent. Either way it is sent through
 * the dispatcher, and outgoing commands are translated and sent the same way. Every dispatcher
 * handler is registered as sequential, and most just call an injected agent's Send. Several
 * message types first pass a filter that checks ICorrelationIdExistence. When a filter drops a
 * message, it logs the message and completes its header itself.
 */
using AgentModel.Contract;
using AgentModel.Implementations;
using AgentModel.Messages;
using FunctionalProgramming;
using MessageBus;
using JalmenexAlta.Messages.Commands;
using PluginsBridge.Messages.Events;
using ProjectTree.Application;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Messages.OnlineMode;
using ProjectTree.Application.Messages.OpenProjectSaga;
using ConfigurationEditor.Messages.Events;
using ProjectTree.Infrastructure.Properties;
using JalmenexAlta.Messages.Events;
using static FunctionalProgramming.Prelude;

namespace ProjectTree.Infrastructure.Adapters;

/// <summary>
/// The constructor does all the wiring. After construction, the only behaviour this class adds is
/// the UnhandledError override plus the filter and ForwardEvent handlers that the dispatcher
/// invokes.
/// </summary>
internal class MessageAdapter : MessageEndPoint
{
    /// <summary>
    /// Receives the exceptions passed to UnhandledError.
    /// </summary>
    private readonly IAgent<Exception> _errorHandler;
    /// <summary>
    /// Records messages that a filter or Handle drops because their component or task id is not
    /// known.
    /// </summary>
    private readonly IAgent<LogMessage> _logAgent;
    /// <summary>
    /// Outgoing bus, used only by Handle to publish commands and events derived from forwarded
    /// events.
    /// </summary>
    private readonly IMessageBus _messageBus;
    /// <summary>
    /// The filter predicates call Exists on this object each time a message arrives, not once at
    /// construction, so an id that becomes known later will pass.
    /// </summary>
    private readonly ICorrelationIdExistence _correlationIdExistence;

    /// <summary>
    /// Each injected agent is only handed to the dispatcher as a handler, and none is stored. The
    /// agents are told apart by their InjectAgent attribute argument; writeProjectToDeviceService
    /// uses the attribute without one.
    /// </summary>
    public MessageAdapter(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IMessageBus messageBus,
        [InjectAgent(InjectingAgentType.BuildProject)]IAgent buildProjectService,
        [InjectAgent]IAgent writeProjectToDeviceService,
        [InjectAgent(InjectingAgentType.LoadTargets)]IAgent loadTargetsService,
        [InjectAgent(InjectingAgentType.SaveProject)]IAgent saveProjectService,
        [InjectAgent(InjectingAgentType.RemoveComponent)]IAgent removeComponentService,
        [InjectAgent(InjectingAgentType.RemoveCommunicationComponent)]IAgent removeCommunicationComponentService,
        [InjectAgent(InjectingAgentType.RenameComponent)]IAgent renameComponentService,
        [InjectAgent(InjectingAgentType.OpenProject)]IAgent openProjectService,
        [InjectAgent(InjectingAgentType.LinkProgramsToTask)]IAgent linkProgramsToTaskService,
        [InjectAgent(InjectingAgentType.CreateNewProject)]IAgent createNewProjectService,
        [InjectAgent(InjectingAgentType.UnlinkProgramFromTask)]IAgent unlinkProgramFromTaskService,
        [InjectAgent(InjectingAgentType.StartDevicePolling)]IAgent startDevicePollingService,
        [InjectAgent(InjectingAgentType.EnableOnlineMode)]IAgent enableOnlineModeService,
        [InjectAgent(InjectingAgentType.AddNewProjectComponent)]IAgent addNewProjectComponentService,
        IAgent<ProgramsLinkedToTask> programsLinkedToTaskHandler,
        IAgent<ProgramUnlinkedFromTask> programUnlinkedFromTaskHandler,
        IAgent<ProgramLinkOrderChanged> programLinkOrderChangedHandler,
        IMessageDispatcherWaitingForConfirmation messageDispatcher,
        IAgent<ComponentNameChanged> componentNameChangedHandler,
        ICorrelationIdExistence correlationIdExistence)
    {
        _errorHandler = errorHandler;
        _logAgent = logAgent;
        _messageBus = messageBus;
        _correlationIdExistence = correlationIdExistence;

        // Subscribes the endpoint to external events, each of which ends up as a message sent
        // through the dispatcher.
        RegisterAltaEvents(messageDispatcher);
        RegisterConfiguratorV2Events(messageDispatcher);

        // Any outgoing Command reaching this endpoint is converted by Translator.From and sent
        // through the same dispatcher as the internal messages. It is then handled by whichever
        // dispatcher handler is registered for its translated type.
        RegisterCommandHandler<Command>(c => messageDispatcher.Send(Translator.From(c)));

        // addNewProjectComponentService also receives AddNewExtensionDevice, which is registered
        // at the end of the constructor.
        messageDispatcher.RegisterSequentiallyHandler<AddNewComponent>(addNewProjectComponentService.Send);

        messageDispatcher.RegisterSequentiallyHandler<WriteToDevice>(writeProjectToDeviceService.Send);

        messageDispatcher.RegisterSequentiallyHandler<BuildProject>(buildProjectService.Send);
        
        messageDispatcher.RegisterSequentiallyHandler<LoadTargets>(loadTargetsService.Send);

        messageDispatcher.RegisterSequentiallyHandler<SaveProject>(saveProjectService.Send);

        // removeComponentService serves both POU removal and task removal, while
        // RemoveCommunicationComponent has its own agent.
        messageDispatcher.RegisterSequentiallyHandler<RemovePouComponent>(removeComponentService
                                                                              .Send);

        messageDispatcher.RegisterSequentiallyHandler<RemoveTaskComponent>(removeComponentService
                                                                               .Send);

        messageDispatcher
            .RegisterSequentiallyHandler<RemoveCommunicationComponent>(removeCommunicationComponentService
                                                                           .Send);

        messageDispatcher.RegisterSequentiallyHandler<RenameComponent>(renameComponentService.Send);

        messageDispatcher.RegisterSequentiallyHandler<OpenProjectFromFile>(openProjectService.Send);

        messageDispatcher.RegisterSequentiallyHandler<LinkProgramsToTask>(linkProgramsToTaskService.Send);

        messageDispatcher.RegisterSequentiallyHandler<CreateNewProject>(createNewProjectService.Send);

        messageDispatcher.RegisterSequentiallyHandler<UnlinkProgramFromTask>(unlinkProgramFromTaskService.Send);

        // ConnectionSettingsApplied is built from the external event in RegisterAltaEvents, and it
        // starts device polling without any correlation-id check.
        messageDispatcher.RegisterSequentiallyHandler<ConnectionSettingsApplied>(startDevicePollingService.Send);
        
        // Each of the four filtered registrations passes an event to its handler only when
        // ICorrelationIdExistence reports the event's id as existing; otherwise Filter logs the
        // event and completes its header. ComponentNameChanged is checked by ComponentUId, and the
        // other three are checked by TaskComponentUId.
        messageDispatcher.RegisterSequentiallyHandler(
            Filter<ProgramsLinkedToTask>(
                ev => _correlationIdExistence.Exists(ev.TaskComponentUId),
                programsLinkedToTaskHandler.Send));

        messageDispatcher.RegisterSequentiallyHandler(
            Filter<ProgramUnlinkedFromTask>(
                ev => _correlationIdExistence.Exists(ev.TaskComponentUId),
                programUnlinkedFromTaskHandler.Send));

        messageDispatcher.RegisterSequentiallyHandler(
            Filter<ProgramLinkOrderChanged>(
                ev => _correlationIdExistence.Exists(ev.TaskComponentUId),
                programLinkOrderChangedHandler.Send));

        messageDispatcher.RegisterSequentiallyHandler(
            Filter<ComponentNameChanged>(
                ev => _correlationIdExistence.Exists(ev.ComponentUId),
                componentNameChangedHandler.Send));

        // Not filtered: the message goes to the online-mode agent as it is.
        messageDispatcher.RegisterSequentiallyHandler<EnableOnlineMode>(
            enableOnlineModeService.Send);

        // ForwardEvent wraps the external events that RegisterAltaEvents does not rebuild. Handle
        // chooses the outgoing bus message according to the inner event's type.
        messageDispatcher.RegisterSequentiallyHandler<ForwardEvent>(Handle);

        // Produced by RegisterConfiguratorV2Events from AddDeviceRequestCreatedEvent, and handled
        // by the same agent as AddNewComponent.
        messageDispatcher.RegisterSequentiallyHandler<AddNewExtensionDevice>(
            addNewProjectComponentService.Send);
    }

    /// <summary>
    /// Five error, validity and availability events are wrapped unchanged in ForwardEvent. The rest
    /// are copied field by field into internal messages with a new CompletionHeader. Each internal
    /// message type built here has a matching dispatcher handler in the constructor.
    /// </summary>
    private void RegisterAltaEvents(IMessageDispatcherWaitingForConfirmation messageDispatcher)
    {
        // The wrapped types are exactly the five matched in Handle's switch. A type wrapped here
        // without a matching case there would reach the throwing default arm.
        RegisterEventHandler<ProgramLinkBecomeValidEvent>(
            e => messageDispatcher.Send(new ForwardEvent(new(), e)));

        RegisterEventHandler<ComponentErrorFixedEvent>(e => messageDispatcher.Send(new ForwardEvent(new(), e)));

        RegisterEventHandler<ProgramLinkBecameInvalidEvent>(
            e => messageDispatcher.Send(new ForwardEvent(new(), e)));

        RegisterEventHandler<ComponentErrorDetectedEvent>(
            e => messageDispatcher.Send(new ForwardEvent(new(), e)));

        RegisterEventHandler<ComponentBecameUnavailableEvent>(
            e => messageDispatcher.Send(new ForwardEvent(new(), e)));

        // The internal copy keeps the external event's task id and program data. The correlation
        // filter in the constructor therefore checks TaskComponentUId on this copy.
        RegisterEventHandler<ProgramsLinkedToTaskEvent>(e
                                                            => messageDispatcher.Send(
                                                                new
                                                                    ProgramsLinkedToTask(
                                                                        new CompletionHeader(),
                                                                        e.TaskComponentUId,
                                                                        e.ProgramExecutionOrders,
                                                                        e.ProgramNames)));

        RegisterEventHandler<ProgramUnlinkedFromTaskEvent>(e
                                                               => messageDispatcher.Send(
                                                                   new
                                                                       ProgramUnlinkedFromTask(
                                                                           new CompletionHeader(),
                                                                           e.TaskComponentUId,
                                                                           e.ProgramExecutionOrder,
                                                                           e.ProgramName)));

        RegisterEventHandler<ProgramLinkOrderChangedEvent>(e
                                                               => messageDispatcher.Send(
                                                                   new
                                                                       ProgramLinkOrderChanged(
                                                                           new CompletionHeader(),
                                                                           e.TaskComponentUId,
                                                                           e.ProgramName,
                                                                           e.OldOrder,
                                                                           e.NewOrder)));

        // Login, password, address and port are copied as received, with no checks at this point.
        RegisterEventHandler<ConnectionSettingsAppliedEvent>(e
                                                                 => messageDispatcher.Send(
                                                                     new ConnectionSettingsApplied(
                                                                         new CompletionHeader(), e.Login,
                                                                         e.Password, e.IpAddress,
                                                                         e.Port,
                                                                         e
                                                                             .ConnectionSettingsComponentUId)));

        RegisterEventHandler<ComponentNameChangedEvent>(e
                                                            => messageDispatcher.Send(
                                                                new ComponentNameChanged(
                                                                    new CompletionHeader(),
                                                                    e.ComponentUId, e.NewName,
                                                                    e.NewFileNames,
                                                                    e.SenderPluginUrn)));
    }

    /// <summary>
    /// Only one event is translated here. A device add request becomes AddNewExtensionDevice
    /// carrying just a new CompletionHeader, so none of the event's own data is passed on.
    /// </summary>
    private void RegisterConfiguratorV2Events(IMessageDispatcherWaitingForConfirmation messageDispatcher)
    {
        RegisterEventHandler<AddDeviceRequestCreatedEvent>(e
                                                               => messageDispatcher.Send(
                                                                   new
                                                                       AddNewExtensionDevice(
                                                                           new CompletionHeader())));

    }
    
    /// <summary>
    /// Builds a dispatcher handler from a predicate. Some().Where(...) becomes empty when the
    /// predicate is false, and Match then picks the branch. On true, ok receives the message and
    /// completing the header is left to it. On false, the filter logs MessageWasDropped with the
    /// message, invokes dropped if one was given, and completes the header here, since ok never
    /// sees the message. For example, a ProgramsLinkedToTask whose TaskComponentUId is unknown is
    /// logged and completed without reaching its agent.
    /// </summary>
    private Func<T, Task> Filter<T>(Func<T, bool> predicate, Func< T, Task> ok, Func<T, Task>? dropped = null)
        where T : Message<CompletionHeader>
        => msg =>
            Some()
                .Where(_ => predicate(msg))
                .Match(
                    _ => ok(msg),
                    () => Some()
                          .Tap(_ => _logAgent.Send(new LogMessage(Resources.MessageWasDropped, msg)))
                          .Tap(_ => dropped?.Invoke(msg) ?? Task.CompletedTask)
                          .Tap(_ => msg.Header.Complete()));
    
    /// <summary>
    /// Variant used inside Handle for an inner event that has already been unwrapped. It neither
    /// logs nor completes a header itself: the caller's dropped callback does the logging, and
    /// Handle completes the ForwardEvent header afterwards.
    /// </summary>
    private static Task Filter( Func<bool> predicate, Func< Task> ok, Func<Task>? dropped = null)
        => Some()
           .Where(_ => predicate())
           .Match(
                _ => ok(),
                () => Some()
                      .Tap(_ => dropped?.Invoke() ?? Task.CompletedTask));

    /// <summary>
    /// Exceptions the endpoint does not handle are passed to the error-handler agent.
    /// </summary>
    public override Task UnhandledError(Exception exception)
        => _errorHandler.Send(exception);

    /// <summary>
    /// Wraps a logging function in an option, and Tap hands it to the switch as the dropped action
    /// for each case. Each case checks the inner event's component or task id with
    /// ICorrelationIdExistence, then either publishes on the message bus or logs the event as
    /// dropped. Component errors map to UpdateProjectComponentErrorCommand through AsFixed or
    /// WithError, and an invalid link maps to UpdateProgramLinkErrorCommand. A valid link maps to
    /// the project tree's own ProgramLinkBecomeValidEvent, and unavailability maps to
    /// MarkComponentAsUnavailableCommand with tooltip texts from resources. Any other inner type
    /// throws NotSupportedException. Otherwise the final Tap completes the ForwardEvent header
    /// whether the event was published or dropped.
    /// </summary>
    private Task Handle(ForwardEvent @event)
        => Some(Fun((MessageBus.Event ev)
                        => _logAgent.Send(new LogMessage(Resources.MessageWasDropped, ev))))
            .Tap(log => @event.InnerEvent switch
                       {
                           ComponentBecameUnavailableEvent da
                               => Filter(() => _correlationIdExistence.Exists(da.ComponentUId),
                                         () => _messageBus.Send(
                                             new
                                                 MarkComponentAsUnavailableCommand(da.ComponentUId,
                                                     ProjectTree.Application.Properties.Resources
                                                         .UnavailableComponentToolTipMessage,
                                                     ProjectTree.Application.Properties.Resources.UnavailableComponentToolTipTitle)),
                                         () => log(da)),
                           ProgramLinkBecomeValidEvent bv
                               => Filter(() => _correlationIdExistence.Exists(bv.TaskComponentUId),
                                         () => _messageBus.Send(
                                             new ProjectTree.Messages.Events.ProgramLinkBecomeValidEvent(bv.TaskComponentUId,
                                                 bv.Order, bv.ProgramName, bv.Image)),
                                         () => log(bv)),
                           ProgramLinkBecameInvalidEvent bi
                               => Filter(() => _correlationIdExistence.Exists(bi.TaskComponentUId),
                                         () => _messageBus.Send(
                                             new
                                                 UpdateProgramLinkErrorCommand(bi.TaskComponentUId,
                                                     bi.ProgramExecutionOrder, bi.ErrorMessage,
                                                     bi.ErrorTitle, bi.ProgramName, bi.Image)),
                                         () => log(bi)),
                           ComponentErrorFixedEvent fi
                               => Filter(() =>
                                             _correlationIdExistence.Exists(fi.ComponentUId),
                                         () => _messageBus.Send(
                                             UpdateProjectComponentErrorCommand.AsFixed(
                                                 fi.ComponentUId)),
                                         () => log(fi)),
                           ComponentErrorDetectedEvent er
                               => Filter(() =>
                                             _correlationIdExistence.Exists(er.ComponentUId),
                                         () => _messageBus.Send(
                                             UpdateProjectComponentErrorCommand.WithError(
                                                 er.ComponentUId)),
                                         () => log(er)),
                           _ => throw new NotSupportedException()
                       })
            .Tap(_ => @event.Header.Complete());
}
