/*
 * Applies a program's link-order change to the stored project and then broadcasts it. Handle sends
 * the repository agent an UpdateProject request whose function runs UpdateProgramLinkOrder on the
 * project. The function then publishes a ProgramLinkOrderChangedEvent with the same task, program,
 * old order and new order. The message header is completed from the repository's success and
 * failure callbacks, not directly by Handle.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Exceptions;
using FunctionalProgramming;
using MessageBus;
using ProjectTree.Application.Domain.Project.Commands;
using ProjectTree.Application.Messages;
using ProjectTree.Messages.Events;

namespace ProjectTree.Application.ApplicationLayer
{
    internal sealed class ProgramLinkOrderChangedEventHandler : BaseAgent<ProgramLinkOrderChanged>
    {
        private readonly IRepositoryAgent<Domain.Project.Project> _projectRepository;
        private readonly IMessageBus _messageBus;

        public ProgramLinkOrderChangedEventHandler(
            IAgent<Exception> errorHandler,
            IAgent<LogMessage> logAgent,
            IMessageBus messageBus,
            IRepositoryAgent<Domain.Project.Project> projectRepository) : base(
            errorHandler,
            logAgent)

        {
            _messageBus = messageBus;
            _projectRepository = projectRepository;
            RegisterHandler<ProgramLinkOrderChanged>(Handle);
        }

        /// <summary>
        /// The completion delegate is built once so both callbacks can share it. The success
        /// callback ignores its argument, and the failure callback is the delegate itself.
        /// </summary>
        private Task Handle(ProgramLinkOrderChanged e) =>
            Prelude.Some<Func<Task>>(() => Task.CompletedTask.Then(() => e.Header.Complete()))
                .Tap(complete => _projectRepository.Send(
                    new UpdateProject(project =>
                        project.Match(
                            p =>
                            {
                                // Wrapping the project in an Option gives a chain in which the
                                // command runs first and the bus event is sent only after Execute
                                // has returned without throwing.
                                Option<Domain.Project.Project> projectOpt = p;

                                return projectOpt.Tap(_ =>
                                        p.Execute(new UpdateProgramLinkOrder(
                                            e.TaskComponentUId,
                                            e.ProgramInstanceName,
                                            e.OldOrder,
                                            e.NewOrder)))
                                    .Tap(_ => _messageBus.Send(new ProgramLinkOrderChangedEvent(
                                        e.TaskComponentUId,
                                        e.ProgramInstanceName,
                                        e.OldOrder,
                                        e.NewOrder)));
                            },
                            () => throw new InvalidOperationException()),
                        _ => complete(),
                        complete,
                        null)));
    }
}
