/*
 * Declares building the orchestrator that opens a device while a project is opened.
 */
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.ApplicationLayer.OpenProjectSaga;

interface IDeviceOrchestratorFactory
{
    /// <summary>
    /// The trigger carries a State value back.
    /// </summary>
    IOrchestrator Create(DeviceContext context, AgentModel.Trigger<State> trigger);
}
