/*
 * Answers whether a component may be added under a parent, or whether a number of programs may be
 * linked to a task. It loads the single project from the repository agent and runs the matching
 * domain check on it. Both public methods go through one private helper and differ only in the
 * check delegate they pass. The result always goes to the caller's result channel: a positive
 * response on success, or a negative one carrying the exception message. Unexpected exceptions are
 * also sent to the error handler before the negative response goes out.
 */
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using MessageBus;
using ProjectTree.Application.Domain.Exceptions;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Messages.ProjectRepository;
using ProjectTree.Messages.Responses;

namespace ProjectTree.Application.ApplicationLayer
{
    internal sealed class CheckComponentAddingPossibilityService : ICheckComponentAddingPossibilityService
    {
        private readonly IRepositoryAgent<Domain.Project.Project> _projectRepository;
        private readonly IAgent<Exception> _errorHandler;

        public CheckComponentAddingPossibilityService(
            IAgent<Exception> errorHandler,
            IRepositoryAgent<Domain.Project.Project> projectRepository)
        {
            _projectRepository = projectRepository;
            _errorHandler = errorHandler;
        }

        public Task Check(Guid parentComponentUId, string targetComponentId, IMessageChannel<Message> resultChannel)
        {
            return CheckAddingPossibility(
                resultChannel,
                project => project.CanAddComponent(parentComponentUId, targetComponentId));
        }

        public Task CheckProgramLinking(Guid taskComponentUId, int count, IMessageChannel<Message> resultChannel)
        {
            return CheckAddingPossibility(
                resultChannel,
                project => project.CanLinkProgramsToTask(taskComponentUId, count));
        }

        /// <summary>
        /// A CanNotAddComponentException counts as a normal refusal and goes straight to the
        /// channel as a negative response. Any other exception goes to the error handler first and
        /// then produces the same negative response. That includes the InvalidOperationException
        /// thrown when the repository returns no project.
        /// </summary>
        private Task CheckAddingPossibility(
            IMessageChannel<Message> resultChannel,
            Func<Domain.Project.Project, Result<Unit>> checkAction) =>
            Prelude.TryCatch(
                    () => _projectRepository
                        .Ask<Domain.Project.Project>(LoadSingleProject.Instance)
                        .Then(project => project ?? throw new InvalidOperationException())
                        .Then(checkAction))
                .Match(
                    _ => resultChannel.Send(new CanAddComponentResponse()),
                    exception => exception is CanNotAddComponentException
                        ? resultChannel.Send(new CanNotAddComponentResponse(exception.Message))
                        : _errorHandler
                            .Send(exception)
                            .Then(() => resultChannel.Send(new CanNotAddComponentResponse(exception.Message))));
    }
}
