/*
 * Declares the factory for the orchestrator that opens a project.
 */
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using AgentModel;
using MessageBus;

namespace ProjectTree.Application.ApplicationLayer.OpenProjectSaga;

public interface IOpenProjectOrchestratorFactory
{
    /// <summary>
    /// Everything about the project arrives in one context.
    /// </summary>
    public IOrchestrator Create(ProjectContext context);
}
