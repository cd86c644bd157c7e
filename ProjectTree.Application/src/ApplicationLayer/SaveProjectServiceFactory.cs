/*
 * Keeps the agents and bus that every save shares, including the serializer agent picked by the
 * InjectAgent attribute. It builds a new SaveProjectService for each request from those shared
 * parts and that request's context. Every call returns a fresh orchestrator, so separate saves do
 * not share saga state, though they use the same repository, serializer and bus.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using MessageBus;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.ApplicationLayer;
internal class SaveProjectServiceFactory : ISaveProjectServiceFactory
{
    private IAgent<Exception> _errorHandler;
    private IAgent<AgentModel.Contract.LogMessage> _logAgent;
    private IRepositoryAgent<Project> _projectRepository;
    private IAgent _serializer;
    private IMessageBus _messageBus;

    public SaveProjectServiceFactory(
        IAgent<Exception> errorHandler,
        IAgent<AgentModel.Contract.LogMessage> logAgent,
        IRepositoryAgent<Project> projectRepository,
        [InjectAgent(InjectingAgentType.Serializer)]IAgent serializer,
        IMessageBus messageBus)
    {
        _errorHandler = errorHandler;
        _logAgent = logAgent;
        _projectRepository = projectRepository;
        _serializer = serializer;
        _messageBus = messageBus;
    }

    public IOrchestrator Create(SaveProjectContext context)
    {
        return new SaveProjectService(_errorHandler, _logAgent, _projectRepository, _serializer, _messageBus, context);
    }
}
