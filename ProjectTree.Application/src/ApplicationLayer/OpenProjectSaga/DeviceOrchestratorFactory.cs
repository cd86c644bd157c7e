/*
 * Builds one DeviceOrchestrator per device being restored. It keeps the shared error handler, log
 * agent, target repository, message bus and return address, and passes them along with each call's
 * device context and trigger.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using MessageBus;
using ProjectTree.Application.Domain.DeviceTarget;

namespace ProjectTree.Application.ApplicationLayer.OpenProjectSaga;

class DeviceOrchestratorFactory : IDeviceOrchestratorFactory
{
    private readonly IAgent<Exception> _errorHandler;
    private readonly IAgent<LogMessage> _logAgent;
    private readonly IRepositoryAgent<Domain.DeviceTarget.DeviceTarget> _deviceTargetRepo;
    private readonly IMessageBus _messageBus;
    private readonly IReturnAddress _returnAddress;

    public DeviceOrchestratorFactory(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent, IRepositoryAgent<Domain.DeviceTarget.DeviceTarget> deviceTargetRepo, IMessageBus messageBus, IReturnAddress returnAddress)
    {
        _errorHandler = errorHandler;
        _logAgent = logAgent;
        _deviceTargetRepo = deviceTargetRepo;
        _messageBus = messageBus;
        _returnAddress = returnAddress;
    }

    /// <summary>
    /// Every call returns a new orchestrator, so per-device state such as the stored failure reason
    /// is never shared between devices.
    /// </summary>
    public IOrchestrator Create(DeviceContext context, Trigger<State> trigger)
    {
        return new DeviceOrchestrator(_errorHandler, _logAgent, _deviceTargetRepo, _messageBus, _returnAddress, context, trigger);
    }
}
