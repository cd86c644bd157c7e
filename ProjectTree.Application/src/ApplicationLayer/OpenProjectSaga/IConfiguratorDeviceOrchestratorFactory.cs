/*
 * Declares building an orchestrator that opens one configurator device from deserialized data.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using ProjectTree.Application.BoundaryObjects;
using ProjectTree.Application.Domain.Project;
using Buffer = System.Buffer;

namespace ProjectTree.Application.ApplicationLayer.OpenProjectSaga;

interface IConfiguratorDeviceOrchestratorFactory
{
    /// <summary>
    /// The trigger signals completion to the waiting flow.
    /// </summary>
    IOrchestrator Create(SingleFileName projectFileName, DeserializedConfiguratorDeviceData configuratorDevice, CompletionTrigger trigger);
}
