/*
 * Reacts to a ProgramUnlinkedFromTask message by asking the project repository to run
 * UnlinkProgramFromTask on the stored project, and publishes bus events for the domain events that
 * change raises. The constructor registers Handle as the only message handler. The same complete
 * function is passed as both the second and third arguments of UpdateProject, so the message
 * header is completed on either outcome. Two transactional handlers are chained: one republishes
 * the unlink details, and the other reports a program that has left every task.
 */
using System;
using System.Threading.Tasks;
using FunctionalProgramming;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Messages;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.Project.Commands;
using ProjectTree.Application.Messages;
using ProjectTree.Messages.Events;
using MessageBus;

namespace ProjectTree.Application.ApplicationLayer;

internal sealed class ProgramUnlinkedFromTaskEventHandler : BaseAgent<ProgramUnlinkedFromTask>
{
    private readonly IRepositoryAgent<Project> _projectRepository;
    private readonly IDomainHandlers _domainHandlers;
    private readonly IMessageBus _messageBus;

    public ProgramUnlinkedFromTaskEventHandler(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent, IMessageBus messageBus,
        IRepositoryAgent<Project> projectRepository, IDomainHandlers domainHandlers) : base(errorHandler, logAgent)
    {
        _messageBus = messageBus;
        _projectRepository = projectRepository;
        _domainHandlers = domainHandlers;
        RegisterHandler<ProgramUnlinkedFromTask>(Handle);
    }

    private Task Handle(ProgramUnlinkedFromTask e)
    {
        // complete is wrapped in Some so that Tap can hand it to the update logic. Calling it
        // completes e.Header once the already finished task continues.
        return Prelude.Some<Func<Task>>(Prelude.Fun(() => Task.CompletedTask.Then(() =>
        {
            e.Header.Complete();
        }))).Tap(complete =>
        {
            Func<Option<Project>, Task> handler =
                opt => Task.CompletedTask
                    .Then(() => opt.Unwrap())
                    .Then(project =>
                    {
                        // The link given to the domain is built from both the instance name and
                        // the execution order that the message carries.
                        project.Execute(new UnlinkProgramFromTask(e.TaskComponentUId,
                            new ProgramLink(e.ProgramInstanceName, e.ProgramExecutionOrder)));
                    });

            return _projectRepository.Send(new UpdateProject(
            handler,
            _ => complete(),
            complete,
            _domainHandlers.RegisterTransactionalHandler<ProgramUnLinkedFromTask>(
                async @event =>
                {
                    // The outgoing event copies the task id, instance name, order and task name
                    // from the domain event, not from the incoming message.
                    await _messageBus.Send(new ProgramUnlinkedFromTaskEvent(@event.TaskComponentUId,
                        @event.Link.ProgramInstanceName,
                        @event.Link.Order,
                        @event.TaskName));
                })
                .AddTransactionalHandler(Handle(),
                _domainHandlers)));
        });
    }

    /// <summary>
    /// Used as the second transactional handler. A ProgramUnlinkedFromAllTasks domain event becomes
    /// a ProgramStateChangedEvent with state false.
    /// </summary>
    private Func<ProgramUnlinkedFromAllTasks, Task> Handle()
    {
        return async @event =>
        {
            await _messageBus.Send(new ProgramStateChangedEvent(@event.ProgramComponentUId, false));
        };
    }
}
