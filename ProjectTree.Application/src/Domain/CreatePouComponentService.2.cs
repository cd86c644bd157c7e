/*
 * Builds the POU component for a device target. It finds the target's POU visual connector, asks
 * the port service for a port on that connector's id, wraps the port, and names the component from
 * the localized resources with a new Guid.
 */
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Properties;

namespace ProjectTree.Application.Domain;

internal sealed class CreatePouComponentService : ICreatePouComponentService
{
    private readonly ICreatePortService _createPortService;

    public CreatePouComponentService(ICreatePortService createPortService)
    {
        _createPortService = createPortService;
    }

    public PouComponent CreateByDeviceTarget(DeviceTarget.DeviceTarget deviceTarget)
    {
        // A target without a POU visual connector cannot produce this component and throws.
        PouVisualConnector pouVisualConnector = deviceTarget.FindVisualConnectorByType<PouVisualConnector>() ?? throw new InvalidOperationException();
        ProjectComponentPort port = new(_createPortService.CreateByConnectorId<NewProjectComponent, NewProjectComponentSnapshot>(pouVisualConnector.ConnectorId, deviceTarget));

        // The connector id is stored on the component next to the port built from it.
        return new PouComponent(Guid.NewGuid(), Resources.PouComponentInstanceName, port, pouVisualConnector.ConnectorId);
    }
}
