/*
 * Builds one RollbackComponentChangesService per rollback request. The factory keeps what every
 * run shares: the agents, message bus, return address, project repository and domain handler
 * registry. Create wraps the request's component id, plugin URN, return channel and completion
 * header into a RollbackComponentChangesContext and hands everything to a new service.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using MessageBus;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Messages.CommandResults;
using UniformResourceName;

namespace ProjectTree.Application.ApplicationLayer;
internal class RollbackComponentChangesServiceFactory : IRollbackComponentChangesFactory
{
    private readonly IAgent<Exception> _errorHandler;
    private readonly IAgent<AgentModel.Contract.LogMessage> _logAgent;
    private readonly IMessageBus _messageBus;
    private readonly IReturnAddress _returnAddress;
    private readonly IRepositoryAgent<Project> _projectRepository;
    private readonly IDomainHandlers _domainHandlers;

    public RollbackComponentChangesServiceFactory(
        IAgent<Exception> errorHandler,
        IAgent<AgentModel.Contract.LogMessage> logAgent,
        IMessageBus messageBus,
        IReturnAddress returnAddress,
        IRepositoryAgent<Project> projectRepository,
        IDomainHandlers domainHandlers)
    {
        _errorHandler = errorHandler;
        _logAgent = logAgent;
        _messageBus = messageBus;
        _returnAddress = returnAddress;
        _projectRepository = projectRepository;
        _domainHandlers = domainHandlers;
    }

    /// <summary>
    /// Each call yields a new orchestrator, so the route flag and rolled-back component one run
    /// records are not seen by another run.
    /// </summary>
    public IOrchestrator Create(Guid componentUId, Urn pluginUrn, IMessageChannel<RollbackComponentChangesResult> returnChannel, CompletionHeader completionHeader)
    {
        return new RollbackComponentChangesService(_errorHandler, _logAgent, new RollbackComponentChangesContext(componentUId, pluginUrn, returnChannel, completionHeader), _messageBus, _returnAddress, _projectRepository, _domainHandlers);
    }
}
