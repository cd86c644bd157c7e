/*
 * Declares factories that each build an orchestrator for one project operation: saving, renaming,
 * resetting, rolling back component changes, and unlinking a program from a task.
 */
using AgentModel.Contract;
using FunctionalProgramming;
using ProjectTree.Application.ApplicationLayer;
using ProjectTree.Application.ApplicationLayer.ChangeFileNameByComponentNameSaga;
using ProjectTree.Application.ApplicationLayer.CreateNewComponentSaga;
using ProjectTree.Application.ApplicationLayer.CreateNewProjectSaga;
using ProjectTree.Application.ApplicationLayer.LinkProgramToTaskSaga;
using ProjectTree.Application.ApplicationLayer.OpenProjectSaga;
using ProjectTree.Application.ApplicationLayer.RemoveCommunicationComponentSaga;
using ProjectTree.Application.ApplicationLayer.SyncComponentNameSaga;
using ProjectTree.Application.Messages;
using AgentModel.Implementations.Saga;
using InjectAgentAttribute = ProjectTree.Application.InjectAgentAttribute;

namespace ProjectTree.Application.ApplicationLayer;

/// <summary>
/// All save inputs arrive in one SaveProjectContext.
/// </summary>
public interface ISaveProjectServiceFactory
{
    IOrchestrator Create(SaveProjectContext context);
}

/// <summary>
/// Both builders take the same arguments. The caller chooses the plugin or the extension variant.
/// The result is sent on returnChannel, and completionHeader is completed when the rename ends.
/// </summary>
public interface IRenameComponentServiceFactory
{
    IOrchestrator CreateForPlugin(Guid componentUId, string newName, UniformResourceName.Urn pluginUrn, MessageBus.IMessageChannel<ProjectTree.Messages.CommandResults.RenameComponentResult> returnChannel, AgentModel.Messages.CompletionHeader completionHeader);
    IOrchestrator CreateForExtension(Guid componentUId, string newName, UniformResourceName.Urn pluginUrn, MessageBus.IMessageChannel<ProjectTree.Messages.CommandResults.RenameComponentResult> returnChannel, AgentModel.Messages.CompletionHeader completionHeader);
}

/// <summary>
/// Reset inputs arrive in one context.
/// </summary>
public interface IResetServiceFactory
{
    public IOrchestrator Create(ResetServiceContext context);
}

/// <summary>
/// This factory takes the component ID and plugin URN directly rather than a context object. The
/// rollback result is sent on returnChannel, and completionHeader marks when it ends.
/// </summary>
public interface IRollbackComponentChangesFactory
{
    public IOrchestrator Create(Guid componentUId, UniformResourceName.Urn pluginUrn, MessageBus.IMessageChannel<ProjectTree.Messages.CommandResults.RollbackComponentChangesResult> returnChannel, AgentModel.Messages.CompletionHeader completionHeader);
}

/// <summary>
/// Unlink inputs arrive in one context.
/// </summary>
public interface IUnlinkProgramFromTaskOrchestratorFactory
{
    public IOrchestrator Create(UnlinkProgramFromTaskContext context);
}
