/*
 * Command pairing a device component id with a task manager component. A null component throws
 * ArgumentNullException, but the id is unchecked; the class is not sealed.
 */
using AgentModel;
using System;

namespace ProjectTree.Application.Domain.Project.Commands;

internal class AddTaskManager : AggregateCommand
{
    public Guid DeviceComponentUId { get; }
    public TaskManagerComponent Component { get; }

    public AddTaskManager(Guid deviceComponentUId, TaskManagerComponent component)
    {
        DeviceComponentUId = deviceComponentUId;
        Component = component ?? throw new ArgumentNullException(nameof(component));
    }
}
