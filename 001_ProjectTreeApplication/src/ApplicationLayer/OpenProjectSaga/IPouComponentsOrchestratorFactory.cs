/*
 * Declares building the orchestrator that opens program organisation unit components.
 */
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using Buffer = ProjectTree.Application.Implementations.Buffer;

namespace ProjectTree.Application.ApplicationLayer.OpenProjectSaga;

interface IPouComponentsOrchestratorFactory
{
    IOrchestrator Create(PouContext state);
}
