/*
 * Declares a provider of the handler for TaskManagerAdded domain events.
 */
using AgentModel;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using MessageBus;
using ProjectTree.Application.Domain.Events;

namespace ProjectTree.Application.ApplicationLayer.CreateNewProjectSaga;


interface ITaskManagerAddedEventHandler
{
    /// <summary>
    /// Returns the handler itself, so it can be registered with a handler registry.
    /// </summary>
    Func<TaskManagerAdded, Task> Handle();
}
