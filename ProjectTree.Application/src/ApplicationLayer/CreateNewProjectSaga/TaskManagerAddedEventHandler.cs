/*
 * Turns a TaskManagerAdded domain event into a bus message. Handle returns a delegate that rejects
 * an event with no connectable tasks, maps each task through Translator.To and sends the resulting
 * TaskManagerAddedEvent.
 */
using System.Runtime.InteropServices;
using FunctionalProgramming;
using MessageBus;
using ProjectTree.Application.Domain.Events;

namespace ProjectTree.Application.ApplicationLayer.CreateNewProjectSaga;

internal sealed class TaskManagerAddedEventHandler : ITaskManagerAddedEventHandler
{
    private readonly IMessageBus _messageBus;

    public TaskManagerAddedEventHandler(IMessageBus messageBus)
    {
        _messageBus = messageBus;
    }

    /// <summary>
    /// The returned delegate captures _messageBus, and the Task it returns is the bus send's Task.
    /// </summary>
    public Func<TaskManagerAdded, Task> Handle()
    {
        return ev =>
               {
                   // The exception is thrown when the delegate runs, before anything is sent.
                   if (!ev.ConnectableTasks.Any())
                   {
                       throw new InvalidOperationException();
                   }

                   return _messageBus.Send(new ProjectTree.Messages.Events.TaskManagerAddedEvent(
                                               evUniqueId: ev.UniqueId,
                                               taskManagerComponentInstanceName: ev.InstanceName,
                                               connectableComponents: ImmutableCollectionsMarshal.AsImmutableArray(
                                                   ev.ConnectableTasks
                                                     .Select(Translator.To)
                                                     .ToArray()),
                                               pluginUrn: Domain.Project.TaskManagerComponent.PluginUrn,
                                               deviceUId: ev.DeviceUId));
               };
    }
}
