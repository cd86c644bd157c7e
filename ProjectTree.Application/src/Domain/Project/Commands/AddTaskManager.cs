/*
 * Carries a task manager component and the UId of its device. A null component throws
 * ArgumentNullException, while the UId is unchecked.
 */
using AgentModel;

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
