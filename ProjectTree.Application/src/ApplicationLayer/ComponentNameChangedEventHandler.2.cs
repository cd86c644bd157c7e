/*
 * Reacts to ComponentNameChanged by updating the stored project: the component is renamed, its
 * file names are replaced, and the recorded domain events are dispatched through a transactional
 * ComponentRenamed handler. That handler publishes ComponentNameChangedEvent and has the
 * repository snapshot the project for the serializer, which publishes ProjectSavedEvent when done.
 * A ComponentNameIntersectionException instead marks the component unavailable and sends a
 * RenameComponentCommand to the sending plugin with the exception message. Other errors go to the
 * error handler.
 */
using AgentModel;
using AgentModel.Contract;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Exceptions;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.Project.Commands;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Messages.ProjectRepository;
using ProjectTree.Application.Properties;
using ProjectTree.Messages.Events;
using FunctionalProgramming;
using MessageBus;
using JalmenexAlta.Messages.Commands;
using PluginsBridge.Messages.Commands;
using PluginsBridge.Messages.CommandResults;
using static FunctionalProgramming.Prelude;

namespace ProjectTree.Application.ApplicationLayer;

internal sealed class ComponentNameChangedEventHandler : BaseAgent<ComponentNameChanged>
{
    private readonly IRepositoryAgent<Project> _projectRepository;
    private readonly IMessageBus _messageBus;
    private readonly IAgent<Exception> _errorHandler;
    /// <summary>
    /// Injected by role through InjectAgent; it receives Serialize messages built from repository
    /// snapshots.
    /// </summary>
    private readonly IAgent _projectSerializer;
    /// <summary>
    /// Registers transactional handlers that receive the events recorded on the project during the
    /// update.
    /// </summary>
    private readonly IDomainHandlers _domainHandlers;
    private readonly IReturnAddress _returnAddress;

    public ComponentNameChangedEventHandler(
        IAgent<Exception> errorHandler, 
        IAgent<LogMessage> logAgent,
        IMessageBus messageBus,
        IDomainHandlers domainHandlers,
        IReturnAddress returnAddress,
        [InjectAgent(InjectingAgentType.Serializer)] IAgent projectSerializer,
        IRepositoryAgent<Project> projectRepository) : base(errorHandler, logAgent)
    {
        _errorHandler = errorHandler;
        _domainHandlers = domainHandlers;
        _returnAddress = returnAddress;
        _messageBus = messageBus;
        _projectSerializer = projectSerializer;
        _projectRepository = projectRepository;
        RegisterHandler<ComponentNameChanged>(Handle);
    }

    private Task Handle(ComponentNameChanged e)
    {
        // All work runs inside the repository's UpdateProject callback, which receives an optional
        // project; a missing one throws so that it reaches MatchError. The reply channel for
        // RenameComponentCommand discards its result. The header is completed in Finally on both
        // the success and error paths.
        return _projectRepository.Send(new UpdateProject(project => TryCatch(() => project
                    .IfNone(() => throw new InvalidOperationException())
                    .Tap(p => p.Execute(new RenameComponent(e.ComponentUId, e.NewName)))
                    .Tap(p => p.Execute(new ChangeComponentFileNames(e.ComponentUId, ComponentFileNames.From(e.NewFileNames))))
                    .Map(p => (Project: p, EventHandler: _domainHandlers
                        .RegisterTransactionalHandler<ComponentRenamed>(c => HandleComponentRenamed(e.ComponentUId, e.NewName, e.SenderPluginUrn))))
                    .Tap(tuple => tuple.EventHandler.SendAllRecordedEvents(tuple.Project)))
                .Finally(() => e.Header.Complete())
                .MatchError(ex => Some(Unit.Default)
                    .Where(_ => ex is ComponentNameIntersectionException)
                    .Tap(_ => Task.WhenAll(
                        _messageBus.Send(new MarkComponentAsUnavailableCommand(e.ComponentUId, Resources.UnavailableComponentToolTipMessage, Resources.UnavailableComponentToolTipTitle)),
                        _messageBus.Send(new RenameComponentCommand(
                            _returnAddress.CreateHeader<RenameComponentResult>(_returnAddress.CreateSingleMessageChannel<RenameComponentResult>(_ => Task.CompletedTask)),
                            e.ComponentUId,
                            e.SenderPluginUrn,
                            ex.Message))))
                    .MatchAll(() => _errorHandler.Send(ex)))));
    }

    /// <summary>
    /// The ComponentRenamed event itself is not read; the UID, name and plugin URN come from the
    /// original ComponentNameChanged event captured at registration.
    /// </summary>
    private Task HandleComponentRenamed(Guid componentUId, string newName, UniformResourceName.Urn pluginUrn)
    {
        // Serialization goes through the repository first, so the serializer receives a snapshot
        // rather than the live project.
        return Some(Unit.Default)
            .Tap(_ => _messageBus.Send(new ComponentNameChangedEvent(newName, componentUId, pluginUrn)))
            .Tap(_ => _projectRepository.Send(new SerializeProject(snapshot => _projectSerializer.Send(new Messages.ProjectSerializer.Serialize(snapshot, () => _messageBus.Send(new ProjectSavedEvent())))))
        ).Ignore();
    }
}
