/*
 * Creates one AddPouComponentOrchestrator per request, combining dependencies injected once into
 * the factory with the request's context. Each Create method builds the orchestrator, calls the
 * matching Configure method to register its steps, and returns it as IOrchestrator. An
 * orchestrator is therefore never handed out before its steps are configured.
 */
using System;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using MessageBus;
using FunctionalProgramming;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Messages;

namespace ProjectTree.Application.ApplicationLayer.CreateNewComponentSaga
{
    internal sealed class AddPouComponentOrchestratorFactory : IAddPouComponentOrchestratorFactory
    {
        private readonly IAgent<Exception> _errorHandler;
        private readonly IAgent<LogMessage> _logAgent;
        private readonly IRepositoryAgent<Project> _projectRepo;
        private readonly IRepositoryAgent<DeviceTarget> _deviceTargetRepository;
        private readonly IMessageBus _messageBus;
        private readonly IAgent _serializer;
        private readonly IDomainHandlers _domainHandlers;
        private readonly IAgent<IFortProxyMessage> _fortDispatcher;
        private readonly IReturnAddress _returnAddress;

        /// <summary>
        /// The same injected instances are passed to every orchestrator this factory creates, so
        /// all sagas share the repositories, bus, serializer and handler registry. The log agent is
        /// kept only to pass on to the orchestrator's base.
        /// </summary>
        public AddPouComponentOrchestratorFactory(
            IAgent<Exception> errorHandler,
            IAgent<LogMessage> logAgent,
            IRepositoryAgent<Project> projectRepo,
            IRepositoryAgent<DeviceTarget> deviceTargetRepository,
            IMessageBus messageBus,
            [InjectAgent(InjectingAgentType.Serializer)] IAgent serializer,
            IDomainHandlers domainHandlers,
            IAgent<IFortProxyMessage> fortDispatcher,
            IReturnAddress returnAddress)
        {
            _errorHandler = errorHandler;
            _logAgent = logAgent;
            _projectRepo = projectRepo;
            _deviceTargetRepository = deviceTargetRepository;
            _messageBus = messageBus;
            _serializer = serializer;
            _domainHandlers = domainHandlers;
            _fortDispatcher = fortDispatcher;
            _returnAddress = returnAddress;
        }

        /// <summary>
        /// Builds a program saga. Prelude.Some wraps a freshly constructed object, so the final
        /// Unwrap always yields it. Tap runs the configuration and Map only widens the type.
        /// </summary>
        public IOrchestrator CreateForProgram(AddPouComponentContext context)
        {
            return Prelude.Some(new AddPouComponentOrchestrator(
                _errorHandler,
                _logAgent,
                _projectRepo,
                _deviceTargetRepository,
                _messageBus,
                _serializer,
                _domainHandlers,
                _fortDispatcher,
                context,
                _returnAddress))
                .Tap(orchestrator =>
                {
                    // Configuration must happen here, before the orchestrator is returned and
                    // started, because only the Configure methods add its steps.
                    orchestrator.ConfigureForProgram();
                })
                .Map(orchestrator => (IOrchestrator)orchestrator)
                .Unwrap();
        }

        /// <summary>
        /// Same construction as CreateForProgram, but it registers the function steps.
        /// </summary>
        public IOrchestrator CreateForFunction(AddPouComponentContext context)
        {
            return Prelude.Some(new AddPouComponentOrchestrator(
                _errorHandler,
                _logAgent,
                _projectRepo,
                _deviceTargetRepository,
                _messageBus,
                _serializer,
                _domainHandlers,
                _fortDispatcher,
                context,
                _returnAddress))
                .Tap(orchestrator =>
                {
                    orchestrator.ConfigureForFunction();
                })
                .Map(orchestrator => (IOrchestrator)orchestrator)
                .Unwrap();
        }

        /// <summary>
        /// Function-block variant; it differs only in the Configure call.
        /// </summary>
        public IOrchestrator CreateForFunctionBlock(AddPouComponentContext context)
        {
            return Prelude.Some(new AddPouComponentOrchestrator(
                _errorHandler,
                _logAgent,
                _projectRepo,
                _deviceTargetRepository,
                _messageBus,
                _serializer,
                _domainHandlers,
                _fortDispatcher,
                context,
                _returnAddress))
                .Tap(orchestrator =>
                {
                    orchestrator.ConfigureForFunctionBlock();
                })
                .Map(orchestrator => (IOrchestrator)orchestrator)
                .Unwrap();
        }
    }
}
