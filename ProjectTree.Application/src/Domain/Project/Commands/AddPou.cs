/*
 * Carries a PouComponent and the UId of the device it goes under, both stored without checks.
 */
using AgentModel;

namespace ProjectTree.Application.Domain.Project.Commands;

internal sealed class AddPou : AggregateCommand
{
    internal Guid DeviceComponentUId { get; }
    internal PouComponent Component { get; }

    internal AddPou(Guid deviceComponentUId, PouComponent component)
    {
        DeviceComponentUId = deviceComponentUId;
        Component = component;
    }
}
