/*
 * Declares building a child orchestrator that opens one communication component from deserialized
 * project data.
 */
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using ProjectTree.Application.BoundaryObjects;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.ApplicationLayer.OpenProjectSaga;

interface ICommunicationComponentOrchestratorFactory
{
    /// <summary>
    /// communicationsOrchestrator is the parent agent this child reports to.
    /// </summary>
    IOrchestrator Create(DeserializedProjectComponentData deserializedData, string deviceTargetUId, SingleFileName projectFileName, Guid componentUId, Guid parentComponentUId, Guid deviceUId, AgentModel.Trigger trigger, IAgent communicationsOrchestrator);
}
