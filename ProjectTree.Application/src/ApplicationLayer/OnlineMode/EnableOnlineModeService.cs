/*
 * Handles a request to enable online mode in two round trips. First it sends the built project's
 * components out to have a project revision generated. When the revision arrives, it sends the
 * enable command with the project's UniqueId and that revision. Errors from enabling are shown to
 * the user, and success is silent.
 */
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using MessageBus;
using ProjectBuilding.Messages.CommandResults;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages.OnlineMode;
using ProjectTree.Application.Messages.ProjectRepository;
using System.Runtime.InteropServices;
using Command = ProjectBuilding.Messages.Commands.GenerateProjectRevisionCommand;
using static FunctionalProgramming.Prelude;

namespace ProjectTree.Application.ApplicationLayer.OnlineMode
{
    internal sealed partial class EnableOnlineModeService : BaseAgent
    {
        private readonly IRepositoryAgent<Domain.Project.Project> _projectRepository;
        private readonly IMessageBus _messageBus;
        private readonly IReturnAddress _returnAddress;
        private readonly IAgent<Exception> _errorHandler;

        public EnableOnlineModeService(
            IAgent<Exception> errorHandler,
            IAgent<LogMessage> logAgent,
            IRepositoryAgent<Domain.Project.Project> projectRepository,
            IMessageBus messageBus,
            IReturnAddress returnAddress) : base(errorHandler, logAgent)
        {
            _errorHandler = errorHandler;
            _projectRepository = projectRepository;
            _messageBus = messageBus;
            _returnAddress = returnAddress;

            // Handle takes the project and starts the revision request.
            RegisterHandler<EnableOnlineMode>(Handle);
        }

        private Func<GenerateProjectRevisionResult, Task> HandleGenerateProjectRevisionResult(Guid projectUId)
        {
            // The project UId is captured here, because the revision reply does not carry it. When
            // no revision is produced, the chain stops quietly and no further command is sent.
            return result => result.Handle(revision => _messageBus.Send(new global::OnlineMode.Messages.Commands.EnableOnlineModeCommand(_returnAddress.CreateHeader(_returnAddress.CreateSingleMessageChannel<global::OnlineMode.Messages.CommandResults.EnableOnlineModeResult>(HandleEnableOnlineModeResult())), projectUId, revision)),
                    () => Task.CompletedTask);
        }

        private Func<global::OnlineMode.Messages.CommandResults.EnableOnlineModeResult, Task> HandleEnableOnlineModeResult()
        {
            // A non-warning error is shown as a notification. A warning is shown as a message view
            // with the warning icon and the error's header.
            return result => result.Handle(() => Task.CompletedTask,
                   errorData => _messageBus.Send(!errorData.IsWarning ? new global::JalmenexAlta.Messages.Commands.ShowNotificationCommand(errorData.Message, errorData.Header) : new global::JalmenexAlta.Messages.Commands.ShowMessageViewCommand(errorData.Message, global::JalmenexAlta.Messages.Commands.MessageIcon.Warning, errorData.Header)));
        }

        /// <summary>
        /// Loads the single project and starts the revision request for it. A missing project throws
        /// InvalidOperationException, which reaches the error handler. The request header is completed
        /// once the revision request is sent, whether or not loading succeeded.
        /// </summary>
        private Task Handle(EnableOnlineMode msg)
        {
            return TryCatch(() => _projectRepository.Ask<Project>(LoadSingleProject.Instance)
                    .AsOption()
                    .IfNone(() => throw new InvalidOperationException())
                    .Tap(Handle))
                .Finally(() =>
                {
                    msg.Header.Complete();
                    return Task.CompletedTask;
                })
                .MatchError(exception => _errorHandler.Send(exception));
        }

        private Task Handle(Project project)
        {
            // Each call builds the project afresh and translates every built component before
            // sending the revision request.
            return _messageBus.Send(new Command(
                _returnAddress.CreateHeader(_returnAddress.CreateSingleMessageChannel<GenerateProjectRevisionResult>(HandleGenerateProjectRevisionResult(project.UniqueId))),
                ImmutableCollectionsMarshal.AsImmutableArray(project.Build().Select(Translator.ToProjectComponent).ToArray())));
        }
    }
}
