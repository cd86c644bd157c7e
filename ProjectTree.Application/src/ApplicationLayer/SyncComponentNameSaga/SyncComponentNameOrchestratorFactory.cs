/*
 * Creates a new SyncComponentNameService for each rename request and passes it the error handler,
 * logger, message bus, return address, project repository and domain handlers that were injected
 * once into the factory. Only the per-request SyncContext and CompletionHeader differ between
 * instances, so each saga keeps its own step state.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using MessageBus;
using PluginsBridge.Messages.Commands;
using PluginsBridge.Messages.CommandResults;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Messages.CommandResults;
using SyncContext = ProjectTree.Application.ApplicationLayer.SyncComponentNameSaga.SyncContext;

namespace ProjectTree.Application.ApplicationLayer.SyncComponentNameSaga;

internal sealed class SyncComponentNameOrchestratorFactory : ISyncComponentNameOrchestratorFactory
{
	private readonly IAgent<Exception> _errorHandler;
	private readonly IAgent<LogMessage> _logger;
	private readonly IMessageBus _messageBus;
	private readonly IReturnAddress _returnAddress;
	private readonly IRepositoryAgent<Project> _projectRepository;
	private readonly IDomainHandlers _domainHandlers;

	public SyncComponentNameOrchestratorFactory(IAgent<Exception> errorHandler,
		IAgent<LogMessage> logger, IMessageBus messageBus,
		IReturnAddress returnAddress, IRepositoryAgent<Project> projectRepository, IDomainHandlers domainHandlers)
	{
		_errorHandler = errorHandler;
		_logger = logger;
		_messageBus = messageBus;
		_returnAddress = returnAddress;
		_projectRepository = projectRepository;
		_domainHandlers = domainHandlers;
	}

	public IOrchestrator Create(SyncContext context, CompletionHeader header)
	{
		// The header given here is the one the service completes after replying, and it is
		// separate from the result header carried inside the context.
		return new SyncComponentNameService(_errorHandler, _logger, header, _messageBus,
			context, _returnAddress, _projectRepository, _domainHandlers);
	}
}
