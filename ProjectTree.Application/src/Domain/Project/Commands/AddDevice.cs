/*
 * Carries a device component to add. Construction rejects null with ArgumentNullException, so
 * Component is never null.
 */
using AgentModel;

namespace ProjectTree.Application.Domain.Project.Commands;

internal sealed class AddDevice : AggregateCommand
{
    public DeviceComponent Component { get; }

    public AddDevice(DeviceComponent component)
    {
        Component = component ?? throw new ArgumentNullException(nameof(component));
    }
}
