/*
 * Declares the factory for the orchestrator that removes a communication component.
 */
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using MessageBus;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.ApplicationLayer.RemoveCommunicationComponentSaga;

public interface IRemoveCommunicationComponentOrchestratorFactory
{
    /// <summary>
    /// The removal request arrives whole in one context.
    /// </summary>
    public IOrchestrator Create(RemoveCommunicationComponentContext context);
}
