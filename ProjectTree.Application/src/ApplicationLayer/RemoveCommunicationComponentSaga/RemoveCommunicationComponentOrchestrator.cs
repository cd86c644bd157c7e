/*
 * Removes a communication component and everything connected below it, then saves the project and
 * replies to the caller. The orchestrator runs two saga steps in order: a pivoting removal step,
 * then a repeatable serialization step. Removal recurses depth-first through connected children,
 * and counting triggers make each parent wait until all of its children are gone. Domain events
 * raised while the project is updated are republished on the message bus. The factory holds the
 * shared services and builds one orchestrator for each request context.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using FunctionalProgramming;
using MessageBus;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.Project.Commands;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Messages.ProjectRepository;
using ProjectTree.Application.Messages.ProjectSerializer;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Events;

namespace ProjectTree.Application.ApplicationLayer.RemoveCommunicationComponentSaga;

internal sealed class RemoveCommunicationComponentOrchestrator : Orchestrator
{
    private readonly IMessageBus _messageBus;
    private readonly global::AgentModel.IDomainHandlers _domainHandlers;
    private readonly IReturnAddress _returnAddress;
    private readonly IRepositoryAgent<Domain.Project.Project> _projectRepository;
    private readonly global::AgentModel.Contract.IAgent _projectSerializer;
    private readonly RemoveCommunicationComponentContext _context;
    private readonly global::AgentModel.DomainEventHandler _domainEventHandler;

    public RemoveCommunicationComponentOrchestrator(
        global::AgentModel.Contract.IAgent<Exception> errorHandler,
        global::AgentModel.Contract.IAgent<LogMessage> logAgent,
        IMessageBus messageBus,
        IReturnAddress returnAddress,
        IRepositoryAgent<Domain.Project.Project> projectRepository,
        [InjectAgent(InjectingAgentType.Serializer)] global::AgentModel.Contract.IAgent projectSerializer,
        global::AgentModel.IDomainHandlers domainHandlers,
        RemoveCommunicationComponentContext context)
        : base(errorHandler, logAgent) {
        _messageBus = messageBus;
        _returnAddress = returnAddress;
        _projectRepository = projectRepository;
        _projectSerializer = projectSerializer;
        _domainHandlers = domainHandlers;
        _context = context;
        // Each domain event raised while a project update runs is turned into a matching bus event
        // carrying the component's UId, so subscribers learn of each removed component or
        // interface and of each UART fix.
        _domainEventHandler = _domainHandlers
            .RegisterTransactionalHandler<CommunicationComponentRemoved>(
                ev => _messageBus.Send(new CommunicationComponentRemovedEvent(ev.ComponentUId)))
            .AddTransactionalHandler<CommunicationInterfaceRemoved>(
                ev => _messageBus.Send(new CommunicationInterfaceRemovedEvent(ev.ComponentUId)), domainHandlers)
            .AddTransactionalHandler<MultipleUartUsageFixed>(
                ev => _messageBus.Send(new MultipleUartUsageFixedEvent(ev.ComponentUId)), domainHandlers);

        // The removal is registered as the pivoting step and serialization as the repeatable step,
        // so the project is saved only after the removal has finished.
        AddPivotingStep(nameof(RemoveComponentsFromProject), RemoveComponentsFromProject);
        AddRepeatableStep(nameof(SerializeProject), SerializeProject);
    }

    /// <summary>
    /// A missing project throws and fails the step. The outer trigger has an infinite timeout, so
    /// the saga advances only when the whole cascade signals success or error.
    /// </summary>
    private Task RemoveComponentsFromProject() =>
        _projectRepository.Ask<Domain.Project.Project>(LoadSingleProject.Instance)
            .Then(project => project ?? throw new InvalidOperationException())
            .Then(project => RemoveCascade(
                _context.ComponentUId,
                _context.PluginUrn,
                _context.DeviceComponentUId,
                project,
                Trigger.Create(
                    ContinueSaga,
                    SagaFailure,
                    AgentModel.Timeout.AsInfinite())));

    /// <summary>
    /// Each child's own cascade is started at once, and none awaits another. The count trigger
    /// fires its success action once it has been signalled as many times as there are children, and
    /// only then is this component removed. For example, if a parent has children A and B, and A
    /// has child C, then C is removed first and signals A's count-1 trigger. A is removed next and
    /// signals the parent's count-2 trigger once, and B signals it again. The parent is removed
    /// last and signals the saga's trigger. Any child's error goes on to the trigger of the level
    /// above.
    /// </summary>
    private Task RemoveCascade(
        Guid componentUId,
        UniformResourceName.Urn pluginUrn,
        Guid deviceComponentUId,
        Domain.Project.Project project,
        Trigger trigger) =>
        // Let us look if there are child components
        TaskEx.AsTask(project
                .FindConnectedComponentUIdsBy(componentUId)
                .ToArray()
                .Some())
            .IfElse(
                // There are child components and we have to remove them first
                children => children.Length > 0,
                childrenUids => Trigger
                    .CreateByCount(
                        childrenUids.Length,
                        () => RemoveCommunicationComponentWithoutChildren(componentUId, pluginUrn,
                            deviceComponentUId, trigger),
                        () => trigger.SignalError())
                    .Some()
                    .Tap(t => childrenUids
                        .ForEach(childId =>
                            RemoveCascade(childId, project.FindComponentEditorInfo(childId)
                                .GetOrElse(() => throw new InvalidOperationException()).PluginUrn,
                                deviceComponentUId, project, t)))
                    .Ignore(),
                _ => RemoveCommunicationComponentWithoutChildren(componentUId, pluginUrn, deviceComponentUId,
                    trigger))
            .Ignore();

    /// <summary>
    /// The owning plugin is asked first, and the project is changed only after the plugin replies.
    /// A one-shot reply channel wraps the result handler, and its header travels with the remove
    /// command. On a successful result, the removal is executed on the loaded project through the
    /// domain event handler, so its events are published. The trigger is then signalled, or an
    /// error is signalled if the update fails. A failed plugin result signals an error straight
    /// away and leaves the project unchanged.
    /// </summary>
    private Task RemoveCommunicationComponentWithoutChildren(
        Guid componentUId,
        UniformResourceName.Urn pluginUrn,
        Guid deviceComponentUId,
        Trigger trigger)
        => Prelude.Fun<PluginsBridge.Messages.CommandResults.RemoveComponentResult, Task>(r =>
                Prelude
                    .Some()
                    .Where(_ => !r.IsFailure)
                    .Match(c => _projectRepository
                            .Send(new UpdateProject(
                                project => project.ThrowIfNone<InvalidOperationException>()
                                    .Tap(p => p.Execute(new RemoveCommunicationComponent(
                                        componentUId,
                                        deviceComponentUId))).AsTask(),
                                _ => trigger.Signal(),
                                () => trigger.SignalError(),
                                _domainEventHandler)),
                        trigger.SignalError))
            .AsOption()
            .Map(f => _returnAddress.CreateSingleMessageChannel(f))
            .Tap(channel => _messageBus
                .Send(new PluginsBridge.Messages.Commands.RemoveComponentCommand(componentUId,
                    _returnAddress.CreateHeader(channel), pluginUrn)))
            .Ignore();

    /// <summary>
    /// The repository hands a project snapshot to the serializer. The saga advances only after the
    /// save succeeds and the saved event has been sent, and a serializer failure fails the saga.
    /// </summary>
    private Task SerializeProject()
        => _projectRepository.Send(new SerializeProject(snapshot =>
            _projectSerializer.Send(new Serialize(snapshot,
                _ => _messageBus.Send(new ProjectSavedEvent()).Then(ContinueSaga),
                SagaFailure))));

    /// <summary>
    /// On completion the caller gets a result built with false, while the failure path below sends
    /// true. The request header is completed only after the reply has been sent.
    /// </summary>
    protected override Task OnSagaCompleted() =>
        _context.ReturnChannel.Send(new RemoveComponentResult(false))
            .Then(() => _context.Header.Complete());

    protected override Task OnSagaFailed() =>
        _context.ReturnChannel.Send(new RemoveComponentResult(true))
            .Then(() => _context.Header.Complete());
}

internal class RemoveCommunicationComponentOrchestratorFactory : IRemoveCommunicationComponentOrchestratorFactory
{
    private readonly global::AgentModel.Contract.IAgent<Exception> _errorHandler;
    private readonly global::AgentModel.Contract.IAgent<LogMessage> _logAgent;
    private readonly IMessageBus _messageBus;
    private readonly IReturnAddress _returnAddress;
    private readonly IRepositoryAgent<Domain.Project.Project> _projectRepository;
    private readonly global::AgentModel.Contract.IAgent _projectSerializer;
    private readonly global::AgentModel.IDomainHandlers _domainHandlers;

    public RemoveCommunicationComponentOrchestratorFactory(
        global::AgentModel.Contract.IAgent<Exception> errorHandler,
        global::AgentModel.Contract.IAgent<LogMessage> logAgent,
        IMessageBus messageBus,
        IReturnAddress returnAddress,
        IRepositoryAgent<Domain.Project.Project> projectRepository,
        [InjectAgent(InjectingAgentType.Serializer)] global::AgentModel.Contract.IAgent projectSerializer,
        global::AgentModel.IDomainHandlers domainHandlers) {
        _errorHandler = errorHandler;
        _logAgent = logAgent;
        _messageBus = messageBus;
        _returnAddress = returnAddress;
        _projectRepository = projectRepository;
        _projectSerializer = projectSerializer;
        _domainHandlers = domainHandlers;
    }

    /// <summary>
    /// Every orchestrator created here shares the same injected services and differs only in its
    /// context.
    /// </summary>
    public IOrchestrator Create(RemoveCommunicationComponentContext context) =>
        new RemoveCommunicationComponentOrchestrator(
            _errorHandler,
            _logAgent,
            _messageBus,
            _returnAddress,
            _projectRepository,
            _projectSerializer,
            _domainHandlers,
            context);
}
