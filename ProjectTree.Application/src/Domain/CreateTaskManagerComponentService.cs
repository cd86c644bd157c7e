/*
 * Builds the task-manager node from the target's task-manager visual connector. Its task connector
 * id drives every step: the port service makes the task port from it, and the same id picks the
 * device components that may connect. Each of those components gets the port's connections group
 * and maximum count.
 */
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Properties;
using System;
using System.Linq;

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
        var taskManagerVisualConnector = deviceTarget.FindVisualConnectorByType<TaskManagerVisualConnector>();
        // The null-conditional merges two failures into a single throw: no task-manager visual
        // connector at all, or one whose TaskConnectorId is null.
        var taskConnectorId = taskManagerVisualConnector?.TaskConnectorId
                              ?? throw new InvalidOperationException();

        var taskPort =
            new ProjectComponentPort(_createPortService.CreateByConnectorId<NewProjectComponent, NewProjectComponentSnapshot>(taskConnectorId, deviceTarget));

        // The argument order differs from the program-unit node: here the port comes before the
        // instance name.
        return new TaskManagerComponent(uniqueId, taskPort, Resources.TaskManagerComponentInstanceName, taskConnectorId,
            [
                .. deviceTarget
                .FindConnectableComponentsBy(taskConnectorId)
                .Select(c => ConnectableComponent.From(
                    c,
                    taskPort.GetConnectionsGroup(),
                    taskPort.GetMaxCount())
                )
            ]);
    }
}
