/*
 * Links several programs to a task in the stored project and publishes a bus event for each domain
 * link event raised. Program instance names are paired by index with their execution orders and
 * sent as one LinkProgramsToTask command. For example, names A and B with orders 2 and 1 give the
 * links A at order 2 and B at order 1. A transactional handler for ProgramLinkedToTask, registered
 * with the update request, turns each raised domain event into a ProgramLinkedToTaskEvent. The
 * header is completed from the repository's success and failure callbacks.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Exceptions;
using FunctionalProgramming;
using MessageBus;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.Project.Commands;
using ProjectTree.Application.Messages;
using ProjectTree.Messages.Events;

namespace ProjectTree.Application.ApplicationLayer
{
    internal sealed class ProgramsLinkedToTaskEventHandler : BaseAgent<ProgramsLinkedToTask>
    {
        private readonly IRepositoryAgent<Project> _projectRepository;
        private readonly IMessageBus _messageBus;
        private readonly IAgent<Exception> _errorHandler;
        private readonly IDomainHandlers _domainHandlers;

        public ProgramsLinkedToTaskEventHandler(
            IAgent<Exception> errorHandler,
            IAgent<LogMessage> logAgent,
            IMessageBus
                messageBus,
            IRepositoryAgent<Project> projectRepository,
            IDomainHandlers domainHandlers) : base(
            errorHandler,
            logAgent)
        {
            _errorHandler = errorHandler;
            _messageBus = messageBus;
            _projectRepository = projectRepository;
            _domainHandlers = domainHandlers;

            RegisterHandler<ProgramsLinkedToTask>(Handle);
        }

        private Task Handle(ProgramsLinkedToTask e) =>
            Prelude.Some<Func<Task>>(() => Task.CompletedTask.Then(() => e.Header.Complete()))
                .Tap(complete => _projectRepository.Send(
                    new UpdateProject(projectOpt =>
                        projectOpt.ThrowIfNone<InvalidOperationException>()
                            .Tap(project => Prelude.Some(e.ProgramInstanceNames
                                    .Select((name, i) => new ProgramLink(name, e.ProgramsExecutionOrder[i]))
                                    .ToFList())
                                .Tap(links => project.Execute(
                                    new LinkProgramsToTask(e.TaskComponentUId, links))))
                            .AsTask(), 
                        _ => complete(),
                        complete,
                        _domainHandlers.RegisterTransactionalHandler<ProgramLinkedToTask>(HandleProgramLinkedToTask()))));

        /// <summary>
        /// Returns a new delegate on each call. It copies the task UId, the link's instance name
        /// and order, and the task name from the domain event into the bus event.
        /// </summary>
        private Func<ProgramLinkedToTask, Task> HandleProgramLinkedToTask() => 
            ev => _messageBus.Send(new ProgramLinkedToTaskEvent(
                ev.TaskComponentUId,
                ev.Link.ProgramInstanceName,
                ev.Link.Order,
                ev.TaskName));
    }
}
