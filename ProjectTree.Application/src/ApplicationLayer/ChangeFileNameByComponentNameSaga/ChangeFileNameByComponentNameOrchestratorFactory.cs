/*
 * Builds one ChangeFileNameByComponentNameService per request, pairing the long-lived dependencies
 * it holds with that request's context and completion header.
 */
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using AgentModel;
using MessageBus;

namespace ProjectTree.Application.ApplicationLayer.ChangeFileNameByComponentNameSaga;

/// <summary>
/// Lets callers start a file-name change without supplying the service's dependencies.
/// </summary>
public interface IChangeFileNameByComponentNameOrchestratorFactory
{
    IOrchestrator Create(ChangeFileNameContext context, CompletionHeader header);
}

class ChangeFileNameByComponentNameOrchestratorFactory(
    IAgent<Exception> errorHandler,
    IAgent<LogMessage> logAgent,
    IRepositoryAgent<Domain.Project.Project> projectRepository,
    [InjectAgent(InjectingAgentType.Serializer)]
    IAgent projectSerializer,
    IMessageBus messageBus,
    IReturnAddress returnAddress,
    IDomainHandlers domainHandlers) : IChangeFileNameByComponentNameOrchestratorFactory
{
    private readonly IRepositoryAgent<Domain.Project.Project> _projectRepository = projectRepository;
    private readonly IAgent _projectSerializer = projectSerializer;
    private readonly IMessageBus _messageBus = messageBus;
    private readonly IReturnAddress _returnAddress = returnAddress;
    private readonly IDomainHandlers _domainHandlers = domainHandlers;
    private readonly IAgent<Exception> _errorHandler = errorHandler;
    private readonly IAgent<LogMessage> _logAgent = logAgent;

    /// <summary>
    /// Arguments follow the service constructor's order, with context and header before the domain
    /// handlers; every call returns a new orchestrator, so no request state carries over.
    /// </summary>
    public IOrchestrator Create(ChangeFileNameContext context, CompletionHeader header) =>
        new ChangeFileNameByComponentNameService(_errorHandler, _logAgent, _projectRepository, _projectSerializer, _messageBus, _returnAddress, context, header, _domainHandlers);
}
