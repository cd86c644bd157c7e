/*
 * Keeps the agents, message bus, return address, project repository and domain handler registry
 * shared across unlink requests. It builds one UnlinkProgramFromTaskOrchestrator per request from
 * these and the request's context. The factory holds no per-request state, so one instance can
 * serve every unlink.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using MessageBus;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Messages.CommandResults;

namespace ProjectTree.Application.ApplicationLayer;
internal class UnlinkProgramFromTaskOrchestratorFactory : IUnlinkProgramFromTaskOrchestratorFactory
{
    private readonly IAgent<Exception> _errorHandler;
    private readonly IAgent<AgentModel.Contract.LogMessage> _logAgent;
    private readonly IMessageBus _messageBus;
    private readonly IReturnAddress _returnAddress;
    private readonly IRepositoryAgent<Project> _projectRepository;
    private readonly IDomainHandlers _domainHandlers;

    public UnlinkProgramFromTaskOrchestratorFactory(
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

    public IOrchestrator Create(UnlinkProgramFromTaskContext context)
    {
        // The orchestrator is nested in UnlinkProgramFromTaskSaga and receives the shared
        // dependencies plus the context naming the task and program.
        return new UnlinkProgramFromTaskSaga.UnlinkProgramFromTaskOrchestrator(_errorHandler, _logAgent, _messageBus, _returnAddress, _projectRepository, _domainHandlers, context);
    }
}
