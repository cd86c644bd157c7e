/*
 * Declares the factory for the orchestrator that links programs to a task.
 */
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using AgentModel;
using FunctionalProgramming;
using MessageBus;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages;
using Buffer = System.Buffer;

namespace ProjectTree.Application.ApplicationLayer.LinkProgramToTaskSaga;

public interface ILinkProgramsToTaskOrchestratorFactory
{
    /// <summary>
    /// The header is completed when linking ends.
    /// </summary>
    IOrchestrator Create(LinkContext context, CompletionHeader header);
}
