/*
 * Turns a LinkProgramsToTask request into a LinkProgramsToTaskCommand on the message bus and
 * applies the reply to the project. Handle loads the single project, looks up the component editor
 * info for the task component, and sends the command with a single-message return channel
 * attached. When the reply arrives, two things happen in parallel through Task.WhenAll. One is
 * either the project update done by Link or, for a failed reply, completing the original request's
 * header. The other is an OpenComponentEditorTabCommand, sent in both cases.
 */
using System;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using AgentModel.Contract;
using FunctionalProgramming;
using MessageBus;
using JalmenexAlta.Messages.Commands;
using PluginsBridge.Messages.CommandResults;
using PluginsBridge.Messages.Commands;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages;
using ProjectTree.Messages.Events;
using IMessageBus = MessageBus.IMessageBus;

namespace ProjectTree.Application.ApplicationLayer;

using AgentModel;
using static FunctionalProgramming.Prelude;

[SuppressMessage(
    "Maintainability",
    "CA1506:Avoid excessive class coupling",
    Justification = "<Ожидание>")]
internal sealed class LinkProgramsToTaskService : BaseAgent
{
    private readonly IRepositoryAgent<Project> _projectRepository;
    private readonly MessageBus.IMessageBus _messageBus;
    private readonly IReturnAddress _returnAddress;
    private readonly IAgent<Exception> _errorHandler;

    public LinkProgramsToTaskService(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IMessageBus messageBus,
        IReturnAddress returnAddress,
        IRepositoryAgent<Project> projectRepository)
        : base(errorHandler, logAgent)
    {
        _errorHandler = errorHandler;
        _messageBus = messageBus;
        _returnAddress = returnAddress;
        _projectRepository = projectRepository;

        // Only LinkProgramsToTask messages reach this agent; each is handled independently by
        // Handle.
        RegisterHandler<LinkProgramsToTask>(Handle);
    }

    /// <summary>
    /// A missing project or missing editor info throws InvalidOperationException before anything is
    /// sent. The command takes its task id, execution order and program names from the request, but
    /// its plugin URN from the looked-up editor info.
    /// </summary>
    private Task Handle(LinkProgramsToTask c) =>
        _projectRepository
            .Ask<Project>(ProjectRepository.LoadSingleProject.Instance)
            .AsOption()
            .OrElse(() => throw new InvalidOperationException())
            .Bind(project => project.FindComponentEditorInfo(c.TaskComponentUId))
            .Match(
                info =>
                    _messageBus.Send(new LinkProgramsToTaskCommand(
                            ReturnHeader:
                            _returnAddress.CreateHeader(_returnAddress.CreateSingleMessageChannel(
                                (LinkProgramsToTaskResult r) =>
                                    Task.WhenAll(
                                        Some(r)
                                            .Where(_ => !r.IsFailure)
                                            .Match(
                                                _ =>
                                                    _projectRepository
                                                        .Send(new UpdateProject(
                                                            project => project.Match(
                                                                p => Link(p, r.TaskComponentUId,
                                                                    r.ProgramsExecutionOrder, r.ProgramNames),
                                                                () => throw new InvalidOperationException()))),
                                                () =>
                                                {
                                                    // Only the failure branch completes the request
                                                    // header here; the success branch hands off to the
                                                    // repository update instead.
                                                    c.Header.Complete();
                                                    return Task.CompletedTask;
                                                }),
                                        _messageBus.Send(new OpenComponentEditorTabCommand(info.PluginUrn, c.TaskComponentUId))))),
                            c.TaskComponentUId,
                            c.ProgramExecutionOrder,
                            info.PluginUrn,
                            c.ProgramNames)),
                () => throw new InvalidOperationException());

    /// <summary>
    /// Pairs each program name with the order at the same index, so orders must be at least as long
    /// as programNames. For example, names [A, B] with orders [2, 1] give links (A, 2) and (B, 1).
    /// The domain command is executed first, then one ProgramLinkedToTaskEvent is published per
    /// link, in name order.
    /// </summary>
    private Task Link(Project project,
        Guid taskComponentUId,
        ImmutableArray<int> orders,
        ImmutableArray<string> programNames) =>
        Some(project)
            .Match(p =>
                Some(programNames.Select((name, i) => new ProgramLink(name, orders[i])).ToFList())
                    .Tap(programLinks => p.Execute(new Domain.Project.Commands.LinkProgramsToTask(taskComponentUId, programLinks)))
                    .Tap(programLinks =>
                        programLinks.ForEach(programLink => _messageBus.Send(
                            new ProgramLinkedToTaskEvent(taskComponentUId, programLink.ProgramName, programLink.Order))))
                    .Ignore(),
            () => throw new InvalidOperationException());
}
