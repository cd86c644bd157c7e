/*
 * Declares building the orchestrator that opens program organisation unit components.
 */
using AgentModel.Contract;
using AgentModel.Implementations.Saga;

namespace ProjectTree.Application.ApplicationLayer.OpenProjectSaga;

interface IPouComponentsOrchestratorFactory
{
    IOrchestrator Create(PouContext state);
}
