/*
 * Builds one AddNewProjectComponentOrchestrator per request. The long-lived dependencies are
 * injected once and shared by every orchestrator it makes. Each request's AddNewComponentContext
 * goes only to its own orchestrator. Because of this, per-saga state such as the plugin reply and
 * the saved plugin URN is never shared between requests.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using MessageBus;
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Messages;

namespace ProjectTree.Application.ApplicationLayer.CreateNewComponentSaga;

internal sealed class AddNewProjectComponentOrchestratorFactory : IAddNewProjectComponentOrchestratorFactory
{
    private readonly IAgent<System.Exception> _errorHandler;
    private readonly IAgent<LogMessage> _logAgent;
    private readonly IRepositoryAgent<Domain.Project.Project> _projectRepository;
    private readonly IRepositoryAgent<Domain.DeviceTarget.DeviceTarget> _deviceTargetRepository;
    private readonly IMessageBus _messageBus;
    private readonly IReturnAddress _returnAddress;
    private readonly ICreateComponentResultAdapter _createComponentResultAdapter;
    
    /// <summary>
    /// The parameters here are in a different order from the orchestrator's constructor, but each
    /// one is assigned to its field by name.
    /// </summary>
    public AddNewProjectComponentOrchestratorFactory(
        IAgent<System.Exception> errorHandler, 
        IAgent<LogMessage> logAgent, 
        IRepositoryAgent<Domain.Project.Project> projectRepository,
        IReturnAddress returnAddress,
        IMessageBus messageBus,
        ICreateComponentResultAdapter createComponentResultAdapter,
        IRepositoryAgent<Domain.DeviceTarget.DeviceTarget> deviceTargetRepository)
    {
        _errorHandler = errorHandler;
        _logAgent = logAgent;
        _projectRepository = projectRepository;
        _returnAddress = returnAddress;
        _messageBus = messageBus;
        _createComponentResultAdapter = createComponentResultAdapter;
        _deviceTargetRepository = deviceTargetRepository;
    }
        
    /// <summary>
    /// Arguments are passed by position in the orchestrator's constructor order. The log agent is
    /// not stored by the orchestrator; it is handed on to the orchestrator's base class.
    /// </summary>
    public IOrchestrator Create(AddNewComponentContext context) =>
        new AddNewProjectComponentOrchestrator(
            _errorHandler, 
            _logAgent,
            _projectRepository,
            _deviceTargetRepository,
            _messageBus,
            _returnAddress,
            _createComponentResultAdapter, context);
}
