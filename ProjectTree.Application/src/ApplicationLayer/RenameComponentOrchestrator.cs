/*
 * Renames a component as a saga: it first asks the owning plugin or extension to rename it, then
 * updates the project model, then saves the project. On the plugin path it may also open the
 * component's editor tab. The first step's reply fills _newFilePaths, and for plugins also
 * _hasUnsavedChanges, which later steps unwrap. The model update records the previous names for
 * its rollback and buffers domain events in _eventsToSend. Those events are published only when
 * the saga completes. Each outcome override sends a result on the context's return channel and
 * then completes the context's header.
 */
using System.Collections.Immutable;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using FunctionalProgramming;
using MessageBus;
using MessageBus.MessageHeaders;
using JalmenexAlta.Messages.Commands;
using PluginsBridge.Messages.Commands;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.Project.Commands;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Messages.ProjectRepository;
using ProjectTree.Application.Messages.ProjectSerializer;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Events;
using UniformResourceName;
using static FunctionalProgramming.Prelude;
using PluginRenameComponentResult = PluginsBridge.Messages.CommandResults.RenameComponentResult;
using ExtensionRenameComponentResult = ExtensionsBridge.Messages.CommandResults.RenameComponentResult;
using OpenComponentEditorTabResult = JalmenexAlta.Messages.CommandResults.OpenComponentEditorTabResult;

namespace ProjectTree.Application.ApplicationLayer;
using static Translator;

/// <summary>
/// One instance serves one rename request; the Configure method that was called decides which steps
/// run.
/// </summary>
internal class RenameComponentOrchestrator
    : Orchestrator
{
    /// <summary>
    /// Holds the request data (component id, new name, plugin URN) and the channel and header used
    /// to answer the caller.
    /// </summary>
    private readonly RenameComponentContext _context;
    private readonly IRepositoryAgent<Project> _projectRepository;
    private readonly IAgent _projectSerializer;
    private readonly IMessageBus _messageBus;
    private readonly IReturnAddress _returnAddress;
    private readonly IDomainHandlers _domainHandlers;

    /// <summary>
    /// Previous file names and instance name, captured before the model is changed;
    /// RollbackRenameProjectComponent unwraps both to restore them.
    /// </summary>
    private Option<ComponentFileNames> _lastComponentFileNames;
    private Option<string> _lastComponentInstanceName;
    /// <summary>
    /// Set from the plugin's or extension's reply; RenameProjectComponent unwraps it, so it must
    /// run after a successful rename step.
    /// </summary>
    private Option<ImmutableArray<string>> _newFilePaths;
    /// <summary>
    /// Only the plugin path sets this, which is why only ConfigureForPlugin adds the step that
    /// unwraps it.
    /// </summary>
    private Option<bool> _hasUnsavedChanges;
    /// <summary>
    /// Events translated from domain events during the model update, kept in the order they were
    /// raised until OnSagaCompleted publishes them.
    /// </summary>
    private FList<Event> _eventsToSend = FList<Event>.Empty;

    public RenameComponentOrchestrator(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        RenameComponentContext context,
        IRepositoryAgent<Project> projectRepository,
        IAgent projectSerializer,
        IMessageBus messageBus,
        IReturnAddress returnAddress,
        IDomainHandlers domainHandlers)
        : base(errorHandler, logAgent)
    {
        _context = context;
        _projectRepository = projectRepository;
        _projectSerializer = projectSerializer;
        _messageBus = messageBus;
        _returnAddress = returnAddress;
        _domainHandlers = domainHandlers;
    }

    /// <summary>
    /// Steps are registered in this order: the plugin rename, the model update (the one step with a
    /// rollback), then save and tab opening.
    /// </summary>
    internal void ConfigureForPlugin()
    {
        AddNonCompensableStep(
            "RenamePluginComponent",
            RenamePluginComponent);

        AddPivotingStep(
            "RenameProjectComponent",
            RenameProjectComponent,
            RollbackRenameProjectComponent);

        AddRepeatableStep(
            "SerializeProject",
            SerializeProject);

        AddRepeatableStep(
            "OpenComponentEditorTab",
            OpenComponentEditorTab);
    }

    /// <summary>
    /// Same as the plugin sequence, but with no editor tab step, since an extension reply carries
    /// no unsaved-changes flag.
    /// </summary>
    internal void ConfigureForExtension()
    {
        AddNonCompensableStep(
            "RenameExtensionComponent",
            RenameExtensionComponent);

        AddPivotingStep(
            "RenameProjectComponent",
            RenameProjectComponent,
            RollbackRenameProjectComponent);

        AddRepeatableStep(
            "SerializeProject",
            SerializeProject);
    }

    private Task RenamePluginComponent()
    {
        return Task.CompletedTask
            .Then(() =>
            {
                // The reply channel is wrapped in a return-address header, unlike the extension
                // path, which passes the channel itself.
                var returnAddress =
                    _returnAddress.CreateHeader<PluginRenameComponentResult>(
                        _returnAddress.CreateSingleMessageChannel<PluginRenameComponentResult>(result =>
                        {
                            // On success, both reply values are stored before the saga continues,
                            // so later steps see them; any failure reply fails the saga.
                            if (!result.IsFailure)
                            {
                                return Task.CompletedTask
                                    .Then(() => _newFilePaths = result.FileNames)
                                    .Then(() => _hasUnsavedChanges = result.HasUnsavedChanges)
                                    .Then(_ => ContinueSaga());
                            }

                            return SagaFailure();
                        }));

                return _messageBus
                    .Send(new RenameComponentCommand(returnAddress, _context.ComponentUId, _context.PluginUrn, _context.NewName));
            });
    }

    private Task RenameExtensionComponent()
    {
        return Task.CompletedTask
            .Then(() =>
            {
                var returnChannel = _returnAddress.CreateSingleMessageChannel<ExtensionRenameComponentResult>(result =>
                {
                    if (!result.IsFailure)
                    {
                        return Task.CompletedTask
                            .Then(() => _newFilePaths = result.FilePaths)
                            .Then(ContinueSaga);
                    }

                    return SagaFailure();
                });

                // The extension is identified by the namespace identifier of the plugin URN held
                // in the context.
                return _messageBus
                    .Send(new ExtensionsBridge.Messages.Commands.RenameComponentCommand(returnChannel)
                    {
                        ComponentUId = _context.ComponentUId,
                        ExtensionNid = _context.PluginUrn.NamespaceIdentifier,
                        NewName = _context.NewName
                    });
            });
    }

    /// <summary>
    /// The new instance name is taken from the converted file names' ComponentName rather than from
    /// _context.NewName. UpdateProject throws if no project is loaded; on success the saga
    /// continues, otherwise it is compensated.
    /// </summary>
    private Task RenameProjectComponent()
        => Some(ComponentFileNames.From(_newFilePaths.Unwrap()))
           .Tap(newFilePaths => _projectRepository
               .Send(new UpdateProject(
                   projectOption => projectOption
                       .ThrowIfNone()
                       .Tap(project => _lastComponentFileNames = project.FindComponentFileNamesBy(_context.ComponentUId))
                       .Tap(project => _lastComponentInstanceName = project.FindComponentInstanceNameBy(_context.ComponentUId))
                       .Tap(project => project
                           .Execute(new ChangeComponentInstanceName(_context.ComponentUId, newFilePaths.ComponentName)))
                       .Tap(project => project
                           .Execute(new ChangeComponentFileNames(_context.ComponentUId, newFilePaths)))
                       .AsTask(),
                   _ => ContinueSaga(),
                   CompensateSaga,
                   handler: _domainHandlers
                       .RegisterTransactionalHandler<ComponentRenamed>(ev => _eventsToSend = _eventsToSend.AddLast(ev.To()))
                       .AddTransactionalHandler<ComponentInstanceNameChanged>(ev => _eventsToSend = _eventsToSend
                           .AddLast(new ComponentInstanceNameChangedEvent(ev.ComponentUId, ev.InstanceName)))
                       .AddTransactionalHandler<ProgramLinkedToAtLeastOneTask>(ev => _eventsToSend = _eventsToSend
                           .AddLast(new ProgramStateChangedEvent(ev.ProgramComponentUId, isActive: true)))
                       .AddTransactionalHandler<ProgramUnlinkedFromAllTasks>(ev => _eventsToSend = _eventsToSend
                           .AddLast(new ProgramStateChangedEvent(ev.ProgramComponentUId, isActive: false))))
               )
           );

    /// <summary>
    /// Reapplies the captured instance name and file names. If this update fails, the saga is
    /// marked as a critical compensation failure instead of being compensated.
    /// </summary>
    private Task RollbackRenameProjectComponent()
        => _projectRepository
            .Send(new UpdateProject(
                projectOption => projectOption
                    .ThrowIfNone()
                    .Tap(project => project
                        .Execute(new ChangeComponentInstanceName(_context.ComponentUId, _lastComponentInstanceName.Unwrap())))
                    .Tap(project => project
                        .Execute(new ChangeComponentFileNames(_context.ComponentUId, _lastComponentFileNames.Unwrap())))
                    .AsTask(),
                onSuccess: _ => CompensateSaga(),
                onFailure: CriticalCompensationFailure));

    /// <summary>
    /// The repository hands the current project to the serializer agent; a failed save compensates
    /// the saga, which rolls back the model update.
    /// </summary>
    private Task SerializeProject()
        => _projectRepository
            .Send(new SerializeProject(project => _projectSerializer.Send(new Serialize(
                project,
                onProjectSaved: _ => ContinueSaga(),
                onFailed: CompensateSaga))));

    /// <summary>
    /// Requests the tab only when the plugin reported unsaved changes, and ignores the reply.
    /// MatchAll continues the saga whether or not the tab was requested.
    /// </summary>
    private Task OpenComponentEditorTab()
    {
        return Some()
            .Where(_ => _hasUnsavedChanges.Unwrap())
            .Map(_ => _returnAddress.CreateSingleMessageChannel<OpenComponentEditorTabResult>(_ => Task.CompletedTask))
            .Tap(returnChannel => _messageBus
                .Send(new OpenComponentEditorTabCommand(returnChannel, _context.PluginUrn, _context.ComponentUId)))
            .MatchAll(ContinueSaga);
    }

    /// <summary>
    /// Buffered events are sent first when there are any. ProjectSavedEvent and the success result
    /// follow, and the header is completed last.
    /// </summary>
    protected override Task OnSagaCompleted()
        => SendBufferedEvents()
            .Then(
                () => _messageBus.Send(new ProjectSavedEvent()).Then(() => _context.ReturnChannel
                    .Send(RenameComponentResult.AsSuccess()).Then(() => _context.CompletionHeader.Complete())));

    private Task SendBufferedEvents()
    {
        var sends = Task.CompletedTask;
        _eventsToSend.ForEach(ev => sends = sends.Then(() => _messageBus.Send(ev)));
        return sends;
    }

    /// <summary>
    /// Failure, compensation and failed compensation all send the same failure result, so the
    /// caller cannot tell them apart.
    /// </summary>
    protected override Task OnSagaFailed()
        => _context.ReturnChannel.Send(RenameComponentResult.AsFailure())
            .Then(_context.CompletionHeader.Complete);

    protected override Task OnSagaCompensated()
        => _context.ReturnChannel.Send(RenameComponentResult.AsFailure())
            .Then(_context.CompletionHeader.Complete);

    protected override Task OnCompensationFailed(string stepName)
        => _context.ReturnChannel.Send(RenameComponentResult.AsFailure())
            .Then(_context.CompletionHeader.Complete);
}
