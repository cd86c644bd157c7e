/*
 * Builds the orchestrator that drives reopening a saved project. The factory receives every
 * collaborator once, including the nested factories for device, configurator device, POU
 * component, task manager and communications orchestrators. Each Create call pairs those shared
 * collaborators with one ProjectContext. Nothing is stored per call, so repeated calls produce
 * independent orchestrators that share the same agents, repositories and message bus.
 */
namespace ProjectTree.Application.ApplicationLayer.OpenProjectSaga;

using System;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using BoundaryObjects;
using Domain;
using Domain.DeviceTarget;
using FunctionalProgramming;
using Messages.DeviceTargetRepository;
using MessageBus;
using Domain.Project;
using Properties;
using UniformResourceName;
using AgentModel;
using Domain.Events;
using Messages;

/// <summary>
/// Its fields are assigned only in the constructor and never reassigned, so one instance can serve
/// any number of Create calls for different projects.
/// </summary>
internal class ProjectOrchestratorFactory : IOpenProjectOrchestratorFactory
{
    private readonly IAgent<Exception> _errorHandler;
    private readonly IAgent<LogMessage> _logAgent;
    /// <summary>
    /// Untyped agent that arrives through the serializer-tagged binding rather than by type alone.
    /// </summary>
    private readonly IAgent _projectSerializer;
    private readonly IMessageBus _messageBus;
    private readonly IReturnAddress _returnAddress;
    private readonly IRepositoryAgent<DeviceTarget> _deviceTargetRepo;
    private readonly IDomainHandlers _domainHandlers;
    private readonly IRepositoryAgent<Project> _projectRepo;
    private readonly IFileSystemManager _fileSystemManager;
    private readonly IAgent<IFortProxyMessage> _fortDispatcher;
    private readonly IConfiguratorDeviceOrchestratorFactory _configuratorDeviceOrchestratorFactory;
    private readonly IDeviceOrchestratorFactory _deviceOrchestratorFactory;
    private readonly CreatePouComponentService _createPouComponentService;
    private readonly IDomainEventHandler<PouAdded> _pouAddedEventHandler;
    private readonly IPouComponentsOrchestratorFactory _pouComponentOrchestratorFactory;
    private readonly CreateTaskManagerComponentService _createTaskManagerComponentService;
    private readonly ICreatePortService _createPortService;
    private readonly ITaskManagerOrchestratorFactory _taskManagerOrchestratorFactory;
    private readonly ICommunicationsOrchestratorFactory _communicationsOrchestratorFactory;

    /// <summary>
    /// Ninject supplies every parameter. The InjectAgent attribute with
    /// InjectingAgentType.Serializer selects which binding fills the untyped IAgent parameter,
    /// while the typed agents and services resolve by their interface or class.
    /// </summary>
    public ProjectOrchestratorFactory(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        [InjectAgent(InjectingAgentType.Serializer)] IAgent projectSerializer,
        IMessageBus messageBus,
        IReturnAddress returnAddress,
        IRepositoryAgent<DeviceTarget> deviceTargetRepo,
        IDomainHandlers domainHandlers,
        IRepositoryAgent<Project> projectRepo,
        IFileSystemManager fileSystemManager,
        IAgent<IFortProxyMessage> fortDispatcher,
        IConfiguratorDeviceOrchestratorFactory configuratorDeviceOrchestratorFactory,
        IDeviceOrchestratorFactory deviceOrchestratorFactory,
        CreatePouComponentService createPouComponentService,
        IDomainEventHandler<PouAdded> pouAddedEventHandler,
        IPouComponentsOrchestratorFactory pouComponentOrchestratorFactory,
        CreateTaskManagerComponentService createTaskManagerComponentService,
        ICreatePortService createPortService,
        ITaskManagerOrchestratorFactory taskManagerOrchestratorFactory,
        ICommunicationsOrchestratorFactory communicationsOrchestratorFactory)
    {
        _errorHandler = errorHandler;
        _logAgent = logAgent;
        _projectSerializer = projectSerializer;
        _messageBus = messageBus;
        _returnAddress = returnAddress;
        _deviceTargetRepo = deviceTargetRepo;
        _domainHandlers = domainHandlers;
        _projectRepo = projectRepo;
        _fileSystemManager = fileSystemManager;
        _fortDispatcher = fortDispatcher;
        _configuratorDeviceOrchestratorFactory = configuratorDeviceOrchestratorFactory;
        _deviceOrchestratorFactory = deviceOrchestratorFactory;
        _createPouComponentService = createPouComponentService;
        _pouAddedEventHandler = pouAddedEventHandler;
        _pouComponentOrchestratorFactory = pouComponentOrchestratorFactory;
        _createTaskManagerComponentService = createTaskManagerComponentService;
        _createPortService = createPortService;
        _taskManagerOrchestratorFactory = taskManagerOrchestratorFactory;
        _communicationsOrchestratorFactory = communicationsOrchestratorFactory;
    }

    /// <summary>
    /// Arguments are positional and must follow the ProjectOrchestrator constructor order. The
    /// per-call context goes sixth, right after the return address, and every other value is the
    /// shared field. Adding a dependency therefore means changing the constructor, the field list
    /// and this call together, because a misplaced argument of the same type would compile and be
    /// silently misassigned.
    /// </summary>
    public IOrchestrator Create(ProjectContext context) =>
        new ProjectOrchestrator(
            _errorHandler,
            _logAgent,
            _projectSerializer,
            _messageBus,
            _returnAddress,
            context,
            _deviceTargetRepo,
            _domainHandlers,
            _projectRepo,
            _fileSystemManager,
            _fortDispatcher,
            _configuratorDeviceOrchestratorFactory,
            _deviceOrchestratorFactory,
            _createPouComponentService,
            _pouAddedEventHandler,
            _pouComponentOrchestratorFactory,
            _createTaskManagerComponentService,
            _createPortService,
            _taskManagerOrchestratorFactory,
            _communicationsOrchestratorFactory);
}
