/*
 * Builds the task manager component for a device target. It uses the task connector id of the
 * target's task manager visual connector to create and wrap a port, and names the component from
 * the localized resources with an id the caller supplies.
 */
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Properties;

namespace ProjectTree.Application.Domain;

internal class CreateTaskManagerComponentService
{
    private readonly ICreatePortService _createPortService;

    public CreateTaskManagerComponentService(ICreatePortService createPortService)
    {
        _createPortService = createPortService;
    }

    internal TaskManagerComponent CreateByDeviceTarget(DeviceTarget.DeviceTarget deviceTarget, Guid uniqueId)
    {
        // The null-conditional access turns both a missing visual connector and a null
        // TaskConnectorId into null, and either case throws.
        string? taskConnectorId = deviceTarget.FindVisualConnectorByType<TaskManagerVisualConnector>()?.TaskConnectorId ?? throw new InvalidOperationException();

        var port = _createPortService.CreateByConnectorId<NewProjectComponent, NewProjectComponentSnapshot>(taskConnectorId, deviceTarget);

        return new TaskManagerComponent(uniqueId, new ProjectComponentPort(port), Resources.TaskManagerComponentInstanceName, taskConnectorId);
    }
}
