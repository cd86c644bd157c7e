/*
 * Declares the factory for the new-project orchestrator.
 */
using AgentModel.Implementations.Saga;
using MessageBus;
using AgentModel.Messages;
using AgentModel.Contract;
using AgentModel;

namespace ProjectTree.Application.ApplicationLayer.CreateNewProjectSaga;

public interface ICreateNewProjectOrchestratorFactory
{
    public IOrchestrator Create(CreateNewProjectContext context);
}
