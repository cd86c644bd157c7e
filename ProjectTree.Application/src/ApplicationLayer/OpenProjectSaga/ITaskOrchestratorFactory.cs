/*
 * Declares building an orchestrator that opens one task from its target component and file names.
 */
using AgentModel;
using AgentModel.Implementations.Saga;
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.ApplicationLayer.OpenProjectSaga;

interface ITaskOrchestratorFactory
{
    /// <summary>
    /// The task's own ID and its task manager's ID are passed separately, with a trigger for
    /// completion.
    /// </summary>
    IOrchestrator Create(Domain.DeviceTarget.Component targetComponent, ComponentFileNames fileNames, Guid taskUId, Guid taskManagerUId, string deviceTargetUId, CompletionTrigger trigger);
}
