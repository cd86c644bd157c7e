/*
 * Builds one orchestrator per deserialized communication component. The services it holds are the
 * same for every component it builds. Each call to Create adds the component's own data, ids,
 * shared completion trigger and the communications orchestrator that reports to it. The factory
 * also passes itself to every orchestrator it builds.
 */
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using MessageBus;
using ProjectTree.Application.BoundaryObjects;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.Project.Commands;
using ProjectTree.Application.Messages.OpenProjectSaga;
using AgentModel;
using System;

namespace ProjectTree.Application.ApplicationLayer.OpenProjectSaga;

internal sealed class CommunicationComponentOrchestratorFactory : ICommunicationComponentOrchestratorFactory
{
    private readonly IAgent<Exception> _errorHandler;
    private readonly IAgent<LogMessage> _logAgent;
    private readonly IMessageBus _messageBus;
    private readonly IRepositoryAgent<DeviceTarget> _deviceTargetRepo;
    private readonly IFileSystemManager _fileSystemManager;
    private readonly IReturnAddress _returnAddress;
    private readonly IDomainHandlers _domainHandlers;
    private readonly IRepositoryAgent<Project> _projectRepo;
    private readonly ICreatePortService _createPortService;

    public CommunicationComponentOrchestratorFactory(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IMessageBus messageBus,
        IRepositoryAgent<DeviceTarget> deviceTargetRepo,
        IFileSystemManager fileSystemManager,
        IReturnAddress returnAddress,
        IDomainHandlers domainHandlers,
        IRepositoryAgent<Project> projectRepo,
        ICreatePortService createPortService)
    {
        _errorHandler = errorHandler;
        _logAgent = logAgent;
        _messageBus = messageBus;
        _deviceTargetRepo = deviceTargetRepo;
        _fileSystemManager = fileSystemManager;
        _returnAddress = returnAddress;
        _domainHandlers = domainHandlers;
        _projectRepo = projectRepo;
        _createPortService = createPortService;
    }

    /// <summary>
    /// Returns a new orchestrator without starting it; the caller must call Start. The dependencies
    /// and the caller's arguments are forwarded in the order the orchestrator's constructor takes
    /// them, with this factory placed between trigger and the project repository.
    /// </summary>
    public IOrchestrator Create(
        DeserializedProjectComponentData deserializedData,
        string deviceTargetUId,
        SingleFileName projectFileName,
        Guid componentUId,
        Guid parentComponentUId,
        Guid deviceUId,
        Trigger trigger,
        IAgent communicationsOrchestrator) =>
        new CommunicationComponentOrchestrator(_errorHandler, _logAgent, _messageBus, deserializedData, deviceTargetUId, projectFileName,
            componentUId, parentComponentUId, deviceUId, _deviceTargetRepo, _fileSystemManager, _returnAddress, _domainHandlers, trigger, this, _projectRepo, _createPortService, communicationsOrchestrator);
}
