/*
 * Declares the factory that builds the orchestrator for adding a new project component.
 */
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using AgentModel;
using FunctionalProgramming;
using MessageBus;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.ApplicationLayer.CreateNewComponentSaga;

public interface IAddNewProjectComponentOrchestratorFactory
{
    /// <summary>
    /// All inputs arrive in one context object.
    /// </summary>
    IOrchestrator Create(AddNewComponentContext context);
}
