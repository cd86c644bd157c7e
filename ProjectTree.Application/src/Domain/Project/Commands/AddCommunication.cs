/*
 * Carries a communications component to add under the device component identified by
 * DeviceComponentUId. The constructor stores both values without checks.
 */
using AgentModel;

namespace ProjectTree.Application.Domain.Project.Commands;

internal sealed class AddCommunication : AggregateCommand
{
    internal Guid DeviceComponentUId { get; }
    internal CommunicationsComponent Component { get; }

    internal AddCommunication(Guid deviceComponentUId, CommunicationsComponent component)
    {
        DeviceComponentUId = deviceComponentUId;
        Component = component;
    }
}
