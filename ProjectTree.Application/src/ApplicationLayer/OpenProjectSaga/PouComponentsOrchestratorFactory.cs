/*
 * Builds one POU components orchestrator per PouContext. It captures the error and log agents,
 * message bus, return address, project repository and domain handlers once at construction and
 * reuses them for every orchestrator it creates. Callers therefore supply only the per-POU context
 * on each call.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using MessageBus;
using ProjectTree.Application.Domain.Project;

using System.Diagnostics.CodeAnalysis;

namespace ProjectTree.Application.ApplicationLayer.OpenProjectSaga;

internal class PouComponentsOrchestratorFactory : IPouComponentsOrchestratorFactory
{
    private readonly IAgent<Exception> _errorHandler;
    private readonly IAgent<LogMessage> _logAgent;
    private readonly IMessageBus _messageBus;
    private readonly IReturnAddress _returnAddress;
    private readonly IRepositoryAgent<Project> _projectRepository;
    private readonly IDomainHandlers _domainHandlers;

    [SuppressMessage("Design", "CA1062:Validate arguments of public methods")]
    public PouComponentsOrchestratorFactory(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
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
    /// Each call returns a new orchestrator. The PouContext struct is copied in by value, but its
    /// component list and completion delegate are references, so they stay shared with the caller.
    /// </summary>
    public IOrchestrator Create(PouContext context) =>
        new PouComponentsOrchestrator(
            _errorHandler, _logAgent, _messageBus, _returnAddress, context, _projectRepository, _domainHandlers);
}
