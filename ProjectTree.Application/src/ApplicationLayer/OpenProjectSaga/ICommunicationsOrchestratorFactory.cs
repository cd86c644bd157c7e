/*
 * Declares building the orchestrator that opens all communications under a parent.
 */
using AgentModel.Contract;
using AgentModel.Implementations.Saga;

namespace ProjectTree.Application.ApplicationLayer.OpenProjectSaga;

interface ICommunicationsOrchestratorFactory
{
    IOrchestrator Create(CommunicationsState state, IAgent parentOrchestrator);
}
