/*
 * Creates the orchestrator that opens all communication components of one device. It combines
 * shared services with a per-device CommunicationsState and the parent orchestrator to notify.
 */
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using MessageBus;
using System;

namespace ProjectTree.Application.ApplicationLayer.OpenProjectSaga
{
    internal sealed class CommunicationsOrchestratorFactory : ICommunicationsOrchestratorFactory
    {
        private readonly IAgent<Exception> _errorHandler;
        private readonly IAgent<LogMessage> _logAgent;
        private readonly IMessageBus _messageBus;
        private readonly ICommunicationComponentOrchestratorFactory _componentOrchestratorFactory;

        public CommunicationsOrchestratorFactory(
            IAgent<Exception> errorHandler,
            IAgent<LogMessage> logAgent,
            IMessageBus messageBus,
            ICommunicationComponentOrchestratorFactory componentOrchestratorFactory)
        {
            _errorHandler = errorHandler;
            _logAgent = logAgent;
            _messageBus = messageBus;
            _componentOrchestratorFactory = componentOrchestratorFactory;
        }

        /// <summary>
        /// The component factory is passed on so the new orchestrator can build one component
        /// orchestrator per communication entry; the result is not started.
        /// </summary>
        public IOrchestrator Create(CommunicationsState state, IAgent parentOrchestrator) =>
            new CommunicationsOrchestrator(
                _errorHandler,
                _logAgent,
                _messageBus,
                parentOrchestrator,
                _componentOrchestratorFactory,
                state);
    }
}
