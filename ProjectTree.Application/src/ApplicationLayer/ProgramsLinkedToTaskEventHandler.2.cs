/*
 * Applies a ProgramsLinkedToTask message to the project inside a repository update. Program names
 * are zipped by index with the execution orders into links, and the domain LinkProgramsToTask
 * command is executed. Each link is then checked against the project's program names. Existing
 * programs produce a ProgramLinkedToTaskEvent, and unknown names produce a
 * LinkOfNonExistentProgramToTaskCreatedEvent.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages;
using ProjectTree.Messages.Events;
using IMessageBus = MessageBus.IMessageBus;

namespace ProjectTree.Application.ApplicationLayer;

using static FunctionalProgramming.Prelude;

[SuppressMessage(
    "Maintainability",
    "CA1506:Avoid excessive class coupling",
    Justification = "<Ожидание>")]
internal sealed class ProgramsLinkedToTaskEventHandler : BaseAgent<ProgramsLinkedToTask>
{
    private readonly IRepositoryAgent<Project> _projectRepository;
    private readonly IMessageBus _messageBus;
    private readonly IAgent<Exception> _errorHandler;

    public ProgramsLinkedToTaskEventHandler(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IMessageBus messageBus,
        IRepositoryAgent<Project> projectRepository)
        : base(errorHandler, logAgent)
    {
        _errorHandler = errorHandler;
        _messageBus = messageBus;
        _projectRepository = projectRepository;

        RegisterHandler<ProgramsLinkedToTask>(Handle);
    }

    /// <summary>
    /// ProgramsExecutionOrder must be at least as long as ProgramNames, because it is indexed by
    /// name position. The program name list is read after the link command runs. Matching ignores
    /// case: a link named main matches an existing MAIN and yields ProgramLinkedToTaskEvent, while
    /// a name with no match yields the non-existent-program event. A missing project throws
    /// InvalidOperationException.
    /// </summary>
    private Task Handle(ProgramsLinkedToTask e) =>
        _projectRepository.Send(new UpdateProject(projectOpt => projectOpt.Match(
            project => Some(e.ProgramNames
                    .Select((name, i) => new ProgramLink(name, e.ProgramsExecutionOrder[i])
                    ).ToFList())
                .Tap(programLinks => project.Execute(new Domain.Project.Commands.LinkProgramsToTask(e.TaskComponentUId, programLinks)))
                .Tap(programLinks =>
                    Some(project.GetAllProgramNames().ToFList())
                        .Tap(programNames => programLinks.ForEach(programLink =>
                            Some(programLink).IfElse(link =>
                                    programNames.Any(existName => string.Equals(link.ProgramName, existName,
                                        StringComparison.OrdinalIgnoreCase)),
                                link => _messageBus.Send(
                                    new ProgramLinkedToTaskEvent(e.TaskComponentUId, link.ProgramName, link.Order)),
                                link => _messageBus.Send(new LinkOfNonExistentProgramToTaskCreatedEvent(
                                    e.TaskComponentUId, link.ProgramName, link.Order)))))),
            () => throw new InvalidOperationException())));
}
