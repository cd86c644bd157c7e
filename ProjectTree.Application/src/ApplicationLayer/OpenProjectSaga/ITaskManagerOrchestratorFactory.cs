/*
 * Declares building the orchestrator that opens a task manager and its deserialized tasks.
 */
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using FunctionalProgramming;
using ProjectTree.Application.BoundaryObjects;

namespace ProjectTree.Application.ApplicationLayer.OpenProjectSaga;

interface ITaskManagerOrchestratorFactory
{
    /// <summary>
    /// parentOrchestrator is the agent the new orchestrator reports to.
    /// </summary>
    IOrchestrator Create(FList<DeserializedProjectComponentData> deserializedTasks, IAgent parentOrchestrator, TaskManagerContext taskManagerState);
}
