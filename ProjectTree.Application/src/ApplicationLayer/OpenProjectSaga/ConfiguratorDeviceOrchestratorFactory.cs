/*
 * Creates one configurator device orchestrator per device found in a saved project. The services
 * it holds are shared by every device. Each call adds the project file name, the deserialized
 * device data and the completion trigger for that device.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using MessageBus;
using ProjectTree.Application.BoundaryObjects;
using ProjectTree.Application.Domain.Project;
using System;

namespace ProjectTree.Application.ApplicationLayer.OpenProjectSaga;

internal sealed class ConfiguratorDeviceOrchestratorFactory : IConfiguratorDeviceOrchestratorFactory
{
	private readonly IAgent<Exception> _errorHandler;
	private readonly IAgent<LogMessage> _logAgent;
    private readonly IReturnAddress _returnAddress;
	private readonly IFileSystemManager _fileSystemManager;
    private readonly IMessageBus _messageBus;
    private readonly IRepositoryAgent<Project> _projectRepo;
    private readonly IDomainHandlers _domainHandlers;

    public ConfiguratorDeviceOrchestratorFactory(
		IAgent<Exception> errorHandler,
		IAgent<LogMessage> logAgent,
        IReturnAddress returnAddress,
		IFileSystemManager fileSystemManager,
        IMessageBus messageBus,
        IRepositoryAgent<Project> projectRepo,
        IDomainHandlers domainHandlers)
    {
		_errorHandler = errorHandler;
		_logAgent = logAgent;
		_returnAddress = returnAddress;
		_fileSystemManager = fileSystemManager;
        _messageBus = messageBus;
        _projectRepo = projectRepo;
        _domainHandlers = domainHandlers;
    }

    /// <summary>
    /// Returns a new orchestrator without starting it. The log agent is passed only so the
    /// orchestrator's base class receives it. The project file name lets the orchestrator resolve
    /// the device's stored file names against the project file's path.
    /// </summary>
    public IOrchestrator Create(
		SingleFileName projectFileName,
		DeserializedConfiguratorDeviceData configuratorDevice,
		CompletionTrigger trigger) =>
		new ConfiguratorDeviceOrchestrator(
			_errorHandler, 
			_logAgent,
			_returnAddress,
			_fileSystemManager,
            _messageBus,
            _projectRepo,
            _domainHandlers,
            projectFileName,
			configuratorDevice,
			trigger);
}
