/*
 * Holds the shared dependencies for project creation and builds a new CreateNewProjectService on
 * every call to Create, combining those dependencies with the request's context. Every
 * orchestrator it creates gets the same repositories, bus, services and agents; only the context
 * differs between them.
 */
using System;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using MessageBus;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Messages.ProjectRepository;

namespace ProjectTree.Application.ApplicationLayer.CreateNewProjectSaga;

internal class CreateNewProjectOrchestratorFactory : ICreateNewProjectOrchestratorFactory
{
    public CreateNewProjectOrchestratorFactory(IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IRepositoryAgent<Project> projectRepo,
        IRepositoryAgent<DeviceTarget> deviceTargetRepository,
        IMessageBus messageBus,
        IDomainHandlers domainHandlers,
        [InjectAgent(InjectingAgentType.Serializer)]
        IAgent serializer,
        IReturnAddress returnAddress,
        CreatePouComponentService createPouComponentService,
        CreateTaskManagerComponentService createTaskManagerComponentService,
        ICreatePortService createPortService,
        IAgent<IFortProxyMessage> fortDispatcher)
    {
        _errorHandler = errorHandler;
        _logAgent = logAgent;
        _projectRepo = projectRepo;
        _deviceTargetRepository = deviceTargetRepository;
        _messageBus = messageBus;
        _domainHandlers = domainHandlers;
        _serializer = serializer;
        _returnAddress = returnAddress;
        _createPouComponentService = createPouComponentService;
        _createTaskManagerComponentService = createTaskManagerComponentService;
        _createPortService = createPortService;
        _fortDispatcher = fortDispatcher;
    }

    /// <summary>
    /// These are set only in the constructor, so every orchestrator built by this factory shares
    /// the same instances.
    /// </summary>
    private IAgent<Exception> _errorHandler;
    private IAgent<LogMessage> _logAgent;
    private IRepositoryAgent<Project> _projectRepo;
    private IRepositoryAgent<DeviceTarget> _deviceTargetRepository;
    private IMessageBus _messageBus;
    private IDomainHandlers _domainHandlers;
    private IAgent _serializer;
    private IReturnAddress _returnAddress;
    private CreatePouComponentService _createPouComponentService;
    private CreateTaskManagerComponentService _createTaskManagerComponentService;
    private ICreatePortService _createPortService;
    private IAgent<IFortProxyMessage> _fortDispatcher;

    /// <summary>
    /// Returns a fresh orchestrator on every call. Because the context is a struct, the service
    /// gets its own copy of it, but the header and return channel inside it still refer to the
    /// caller's objects.
    /// </summary>
    public IOrchestrator Create(CreateNewProjectContext context)
    {
        return new CreateNewProjectService(_errorHandler,
            _logAgent, 
            _projectRepo,
            _deviceTargetRepository,
            _messageBus,
            _domainHandlers,
            _serializer,
            _returnAddress,
            _createPouComponentService,
            _createTaskManagerComponentService,
            _createPortService,
            _fortDispatcher, 
            context);
    }
}
