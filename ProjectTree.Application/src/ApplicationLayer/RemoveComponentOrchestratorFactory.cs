/*
 * Creates a new RemoveComponentService orchestrator for each removal request. It passes on the
 * error handler, log agent, project repository, return address, message bus, project serializer
 * and domain handlers received through injection, together with the request's completion header.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using MessageBus;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.ApplicationLayer
{
    internal sealed class RemoveComponentOrchestratorFactory : IRemoveComponentOrchestratorFactory
    {
        private readonly IAgent<Exception> _errorHandler;
        private readonly IAgent<LogMessage> _logAgent;
        private readonly IRepositoryAgent<Project> _projectRepository;
        private readonly IReturnAddress _returnAddress;
        private readonly IMessageBus _messageBus;
        private readonly IAgent _projectSerializer;
        private readonly IDomainHandlers _domainHandlers;

        /// <summary>
        /// The InjectAgent attribute with the Serializer type marks which IAgent is wanted for the
        /// project serializer parameter.
        /// </summary>
        public RemoveComponentOrchestratorFactory(
            IAgent<Exception> errorHandler,
            IAgent<LogMessage> logAgent,
            IRepositoryAgent<Project> projectRepository,
            IReturnAddress returnAddress,
            IMessageBus messageBus,
            [InjectAgent(InjectingAgentType.Serializer)] IAgent projectSerializer,
            IDomainHandlers domainHandlers)
        {
            _errorHandler = errorHandler;
            _logAgent = logAgent;
            _projectRepository = projectRepository;
            _returnAddress = returnAddress;
            _messageBus = messageBus;
            _projectSerializer = projectSerializer;
            _domainHandlers = domainHandlers;
        }

        /// <summary>
        /// Each call returns a new service. The header goes between the serializer and the domain
        /// handlers to match the RemoveComponentService constructor order.
        /// </summary>
        public IOrchestrator Create(CompletionHeader header) =>
            new RemoveComponentService(
                _errorHandler,
                _logAgent,
                _projectRepository,
                _returnAddress,
                _messageBus,
                _projectSerializer,
                header,
                _domainHandlers);
    }
}
