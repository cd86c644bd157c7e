/*
 * Runs a four-step saga that links programs to a task. It loads the task's editor info from the
 * project, asks the plugin to link, records the links through the project repository and then
 * opens the task's editor tab. The steps share the editor info cached in _componentEditorInfo and
 * the request held in _context, so the load step must run before any step that unwraps that info.
 * When the saga ends, its outcome goes back over the context's return channel, and only then is
 * the completion header completed.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using FunctionalProgramming;
using MessageBus;
using MessageBus.MessageHeaders;
using JalmenexAlta.Messages.CommandResults;
using JalmenexAlta.Messages.Commands;
using PluginsBridge.Messages.CommandResults;
using PluginsBridge.Messages.Commands;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.Project.Commands;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Messages.ProjectRepository;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Events;
using static FunctionalProgramming.Prelude;

namespace ProjectTree.Application.ApplicationLayer.LinkProgramToTaskSaga;

internal sealed partial class LinkProgramsToTaskService : Orchestrator
{
    private readonly IMessageBus _messageBus;
    private readonly IReturnAddress _returnAddress;
    private readonly IRepositoryAgent<Project> _projectRepository;
    private readonly CompletionHeader _header;
    /// <summary>
    /// Per-request input: the task id, the program names, their run orders and the channel that
    /// receives the final result.
    /// </summary>
    private readonly LinkContext _context;
    private readonly IDomainHandlers _domainHandlers;

    /// <summary>
    /// Empty until LoadInfo stores the task's editor info. CreateLinkInPluginCommand and
    /// OpenComponentTab unwrap it, so they rely on that step having run first.
    /// </summary>
    private Option<ComponentEditorInfo> _componentEditorInfo;

    public LinkProgramsToTaskService(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IMessageBus messageBus,
        IReturnAddress returnAddress,
        IRepositoryAgent<Project> projectRepository,
        CompletionHeader header,
        LinkContext context,
        IDomainHandlers domainHandlers)
        : base(errorHandler, logAgent)
    {
        _messageBus = messageBus;
        _returnAddress = returnAddress;
        _projectRepository = projectRepository;
        _header = header;
        _context = context;
        _domainHandlers = domainHandlers;

        // Steps are registered in run order. The plugin link is the pivoting step, while the
        // project update and the tab opening are registered as repeatable.
        AddReadOnlyStep("LoadInfo", LoadInfo);

        AddPivotingStep(nameof(LinkInPlugin), LinkInPlugin, null);

        AddRepeatableStep("LinkInProject", LinkInProject);

        AddRepeatableStep("OpenComponentTab", OpenComponentTab);
    }

    /// <summary>
    /// Throws if the repository returns no project, or if the project has no editor info for the
    /// task. Otherwise it caches the info and advances the saga.
    /// </summary>
    private Task LoadInfo() =>
        _projectRepository.Ask<Project>(LoadSingleProject.Instance)
            .Then(project => project ?? throw new InvalidOperationException())
            .Then(project => project.FindComponentEditorInfo(_context.TaskComponentUId))
            .Then(option => option.Unwrap())
            .Then(editorInfo => _componentEditorInfo = editorInfo)
            .Then(ContinueSaga);

    /// <summary>
    /// Asks the task's plugin to link the programs; HandleLinkInPluginResult decides on its single
    /// reply whether the saga goes on.
    /// </summary>
    private Task LinkInPlugin() =>
        Some(_returnAddress.CreateSingleMessageChannel<LinkProgramsToTaskResult>(HandleLinkInPluginResult))
            .Map(channel => CreateLinkInPluginCommand(_returnAddress.CreateHeader(channel)))
            .Tap(command => _messageBus.Send(command));

    /// <summary>
    /// Records the links in the project; every ProgramLinkedToTask the task raises is published on
    /// the bus within the same update.
    /// </summary>
    private Task LinkInProject() =>
        LinkInProjectRepository(_domainHandlers.RegisterTransactionalHandler<ProgramLinkedToTask>(PublishProgramLinked));

    /// <summary>
    /// The saga does not advance when the command is sent. It advances only when the single reply
    /// arrives on the return channel.
    /// </summary>
    private Task OpenComponentTab()=> Some(_returnAddress.CreateSingleMessageChannel
        <OpenComponentEditorTabResult>(_ => ContinueSaga()))
        .Tap(returnChannel => _messageBus.Send(new OpenComponentEditorTabCommand(returnChannel,
                _componentEditorInfo.Unwrap().PluginUrn,
                _context.TaskComponentUId)));

    /// <summary>
    /// Pairs each program name with the order at the same index, so names [A, B] with orders [2, 1]
    /// give links (A, 2) and (B, 1). Orders must hold at least as many entries as names or the
    /// indexing throws, and any extra orders are ignored. All links reach the project in one
    /// LinkProgramsToTask command.
    /// </summary>
    private static void Link(Project project,
        Guid taskComponentUId,
        ImmutableArray<int> orders,
        ImmutableArray<string> programInstanceNames )
    {
        Some(programInstanceNames
                    .Select((name, i) => new ProgramLink(name, orders[i]))
                    .ToFList())
                .Tap(programLinks => project.Execute(
                    new LinkProgramsToTask(taskComponentUId, programLinks)))
                .Ignore();
    }

    /// <summary>
    /// The result flag is false here and true in OnSagaFailed. The header is completed only after
    /// the result has been sent.
    /// </summary>
    protected override Task OnSagaCompleted() => _context.ReturnChannel.Send(new AddProgramLinksToTaskResult(false)).Then(_header.Complete);

    protected override Task OnSagaFailed() => _context.ReturnChannel.Send(new AddProgramLinksToTaskResult(true)).Then(_header.Complete);

    /// <summary>
    /// A failed plugin reply ends the saga as a failure instead of moving on to the next step.
    /// </summary>
    private Task HandleLinkInPluginResult(LinkProgramsToTaskResult result) =>
        result.IsFailure ? SagaFailure() : ContinueSaga();

    private LinkProgramsToTaskCommand CreateLinkInPluginCommand(ReturnAddressHeader<LinkProgramsToTaskResult> header)
    {
        return new (header,
            _context.TaskComponentUId,
            _context.ProgramExecutionOrder,
            _componentEditorInfo.Unwrap().PluginUrn,
            _context.ProgramInstanceNames);
    }

    /// <summary>
    /// Copies the task id, program name, order and task name from the domain event onto the bus
    /// event.
    /// </summary>
    private Task PublishProgramLinked(ProgramLinkedToTask @event)
    {
        return _messageBus.Send(new ProgramLinkedToTaskEvent(
             @event.TaskComponentUId,
            @event.Link.ProgramInstanceName,
            @event.Link.Order,
            @event.TaskName));
    }

    /// <summary>
    /// The update function unwraps the loaded project, throwing if there is none, and applies Link.
    /// Success continues the saga and failure ends it. The given handler is passed along with the
    /// update.
    /// </summary>
    private Task LinkInProjectRepository(DomainEventHandler handler)
    {
        return _projectRepository.Send(new UpdateProject(option => Task.CompletedTask.Then(() => option.Unwrap())
            .Then(
                project => Link(project,
                    _context.TaskComponentUId,
                    _context.ProgramExecutionOrder,
                    _context.ProgramInstanceNames)),
            _ => ContinueSaga(),
            SagaFailure,
            handler));
    }
}
