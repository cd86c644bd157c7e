/*
 * Turns a domain TaskManagerAdded event into a TaskManagerAddedEvent message on the bus.
 */
using FunctionalProgramming;
using MessageBus;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Messages.Events;

namespace ProjectTree.Application.ApplicationLayer.CreateNewProjectSaga;

internal sealed class TaskManagerAddedEventHandler : ITaskManagerAddedEventHandler
{
    private readonly IMessageBus _messageBus;

    public TaskManagerAddedEventHandler(IMessageBus messageBus) => _messageBus = messageBus;

    /// <summary>
    /// Requires at least one connectable task and throws InvalidOperationException otherwise. Each
    /// task is mapped with Translator.To, and an absent MaxCount becomes null, so Some(3) is sent
    /// as 3.
    /// </summary>
    public Func<TaskManagerAdded, Task> Handle() => ev =>
        ev.ConnectableTasks.Any() switch
        {
            true => _messageBus.Send(
                 new TaskManagerAddedEvent(
                     ev.UniqueId,
                     ev.InstanceName,
                     [.. ev.ConnectableTasks.Select(Translator.To)],
                     Domain.Project.TaskManagerComponent.PluginUrn,
                     ev.DeviceUId,
                     ev.MaxCount.Match<int?>(i => i, static () => null))),
            _ => throw new InvalidOperationException()
        };
}
