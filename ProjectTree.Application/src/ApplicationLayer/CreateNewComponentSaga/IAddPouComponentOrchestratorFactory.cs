/*
 * Declares a factory with one builder per program organisation unit kind, all from the same
 * context.
 */
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using AgentModel;
using MessageBus;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.ApplicationLayer.CreateNewComponentSaga;

public interface IAddPouComponentOrchestratorFactory
{
    IOrchestrator CreateForProgram(AddPouComponentContext context);
    IOrchestrator CreateForFunction(AddPouComponentContext context);
    IOrchestrator CreateForFunctionBlock(AddPouComponentContext context);
}
