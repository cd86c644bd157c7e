/*
 * Declares the factory for the orchestrator that synchronises a component's name.
 */
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using AgentModel;
using MessageBus;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages;

namespace ProjectTree.Application.ApplicationLayer.SyncComponentNameSaga;

public interface ISyncComponentNameOrchestratorFactory
{
    /// <summary>
    /// The header is completed when synchronising ends.
    /// </summary>
    IOrchestrator Create(SyncContext context, CompletionHeader header);
}
