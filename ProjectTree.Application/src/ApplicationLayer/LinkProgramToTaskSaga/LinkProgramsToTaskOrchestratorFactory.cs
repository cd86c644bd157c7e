/*
 * Creates link-programs-to-task orchestrators, one for each request. The factory holds the shared
 * services, and each request supplies its own LinkContext and completion header. LinkContext
 * carries the task being linked, the program data and the channel where the result is returned.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using MessageBus;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Messages.CommandResults;
using System.Collections.Immutable;

namespace ProjectTree.Application.ApplicationLayer.LinkProgramToTaskSaga
{
    /// <summary>
    /// All injected services are stored unchanged and passed to every orchestrator this factory
    /// creates.
    /// </summary>
    internal sealed class LinkProgramsToTaskOrchestratorFactory : ILinkProgramsToTaskOrchestratorFactory
    {
        private readonly IAgent<Exception> _errorHandler;
        private readonly IAgent<LogMessage> _logger;
        private readonly IMessageBus _messageBus;
        private readonly IReturnAddress _returnAddress;
        private readonly IRepositoryAgent<Domain.Project.Project> _projectRepository;
        private readonly IDomainHandlers _domainHandlers;

        public LinkProgramsToTaskOrchestratorFactory(
            IAgent<Exception> errorHandler,
            IAgent<LogMessage> logger,
            IMessageBus messageBus,
            IReturnAddress returnAddress,
            IRepositoryAgent<Domain.Project.Project> projectRepository,
            IDomainHandlers domainHandlers)
        {
            _errorHandler = errorHandler;
            _logger = logger;
            _messageBus = messageBus;
            _returnAddress = returnAddress;
            _projectRepository = projectRepository;
            _domainHandlers = domainHandlers;
        }

        public IOrchestrator Create(LinkContext context, CompletionHeader header)
        {
            // Each call creates a new LinkProgramsToTaskService, which receives the per-request
            // header and context together with the shared dependencies.
            return new LinkProgramsToTaskService(_errorHandler, _logger, _messageBus, _returnAddress, _projectRepository, header, context, _domainHandlers);
        }
    }

    /// <summary>
    /// As a readonly struct, a default LinkContext holds an empty Guid, default ImmutableArray
    /// values and a null ReturnChannel.
    /// </summary>
    public readonly struct LinkContext
    {
        public LinkContext(Guid taskComponentUId, ImmutableArray<int> programExecutionOrder, ImmutableArray<string> programInstanceNames, IMessageChannel<AddProgramLinksToTaskResult> returnChannel)
        {
            TaskComponentUId = taskComponentUId;
            ProgramExecutionOrder = programExecutionOrder;
            ProgramInstanceNames = programInstanceNames;
            ReturnChannel = returnChannel;
        }

        public Guid TaskComponentUId { get; }

        /// <summary>
        /// Holds the execution order values for the programs to be linked to the task.
        /// </summary>
        public ImmutableArray<int> ProgramExecutionOrder { get; }

        /// <summary>
        /// Holds the instance names of the programs to be linked to the task.
        /// </summary>
        public ImmutableArray<string> ProgramInstanceNames { get; }

        /// <summary>
        /// Receives the AddProgramLinksToTaskResult for this request.
        /// </summary>
        public IMessageChannel<AddProgramLinksToTaskResult> ReturnChannel { get; }
    }
}
