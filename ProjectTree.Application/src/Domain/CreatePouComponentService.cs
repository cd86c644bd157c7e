/*
 * Builds the program-unit node for a device target. It finds the target's POU visual connector,
 * asks the port service for a port on that connector and wraps the result as a project-component
 * port. The same connector id then selects the device components that may attach, and each one is
 * stamped with the port's connections group and maximum count so that it matches the port's
 * limits. A target without this visual connector throws InvalidOperationException.
 */
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Properties;
using System;
using System.Linq;

namespace ProjectTree.Application.Domain;

internal sealed class CreatePouComponentService : ICreatePouComponentService
{
    private readonly ICreatePortService _createPortService;

    public CreatePouComponentService(ICreatePortService createPortService)
    {
        _createPortService = createPortService;
    }

    public PouComponent CreateByDeviceTarget(DeviceTarget.DeviceTarget deviceTarget, Guid pouUId)
    {

        var pouVisualConnector = deviceTarget.FindVisualConnectorByType<PouVisualConnector>()
                                 ?? throw new InvalidOperationException();

        var pouPort =
            new ProjectComponentPort(
                _createPortService.CreateByConnectorId<NewProjectComponent, NewProjectComponentSnapshot>(
                    pouVisualConnector.ConnectorId, deviceTarget));

        // The collection expression copies the connectable components into a fixed list while the
        // node is built, so the node does not hold a query that would run again later.
        return new PouComponent(pouUId, Resources.PouComponentInstanceName, pouPort,
            pouVisualConnector.ConnectorId,
            [
                .. deviceTarget
                .FindConnectableComponentsBy(pouVisualConnector.ConnectorId)
                .Select(c => ConnectableComponent.From(
                    c,
                    pouPort.GetConnectionsGroup(),
                    pouPort.GetMaxCount())
                )
            ]
        );
    }
}
