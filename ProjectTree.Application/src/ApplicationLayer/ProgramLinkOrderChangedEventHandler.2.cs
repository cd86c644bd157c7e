/*
 * Reacts to a ProgramLinkOrderChanged message by updating the project through the repository
 * agent. Inside the update callback it first executes UpdateProgramLinkOrder on the project with
 * the task id, program name and old and new orders. It then publishes a
 * ProgramLinkOrderChangedEvent carrying the same four values, so the bus event is sent only after
 * the domain change ran.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using AgentModel;
using AgentModel.Contract;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.Project.Commands;
using ProjectTree.Application.Messages;
using ProjectTree.Messages.Events;
using IMessageBus = MessageBus.IMessageBus;

namespace ProjectTree.Application.ApplicationLayer;

using FunctionalProgramming;
using static FunctionalProgramming.Prelude;

[SuppressMessage(
    "Maintainability",
    "CA1506:Avoid excessive class coupling",
    Justification = "<Ожидание>")]
internal sealed class ProgramLinkOrderChangedEventHandler : BaseAgent<ProgramLinkOrderChanged>
{
    private readonly IRepositoryAgent<Project> _projectRepository;
    private readonly IMessageBus _messageBus;
    private readonly IAgent<Exception> _errorHandler;

    public ProgramLinkOrderChangedEventHandler(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IMessageBus messageBus,
        IRepositoryAgent<Project> projectRepository)
        : base(errorHandler, logAgent)
    {
        _errorHandler = errorHandler;
        _messageBus = messageBus;
        _projectRepository = projectRepository;

        RegisterHandler<ProgramLinkOrderChanged>(Handle);
    }

    /// <summary>
    /// The callback receives an optional project; when the repository has none, it throws
    /// InvalidOperationException and no event is published.
    /// </summary>
    private Task Handle(ProgramLinkOrderChanged e) => _projectRepository.Send(
        new UpdateProject(
            project => project.Match(
                p => Some(p)
                    .Tap(p => p.Execute(new UpdateProgramLinkOrder(e.TaskComponentUId, e.ProgramName, e.OldOrder, e.NewOrder)))
                    .Tap(p => _messageBus.Send(new ProgramLinkOrderChangedEvent(e.TaskComponentUId, e.ProgramName, e.OldOrder, e.NewOrder))),
                () => throw new InvalidOperationException())));
}
