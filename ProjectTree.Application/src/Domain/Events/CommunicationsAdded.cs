/*
 * Domain event for a communications component added under a device, carrying both identifiers, the
 * instance name and the components that can connect to it.
 */
using AgentModel;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain.Events
{
    internal sealed class CommunicationsAdded : DomainEvent
    {
        internal Guid DeviceUId { get; }
        internal Guid ComponentUId { get; }
        internal string InstanceName { get; }
        /// <summary>
        /// This list is an FList, while PouAdded uses ImmutableArray, so handlers read the two
        /// differently.
        /// </summary>
        internal FList<ConnectableComponent> ConnectableComponents { get; }

        internal CommunicationsAdded(
            Guid deviceUId,
            Guid componentUId,
            string instanceName,
            FList<ConnectableComponent> connectableComponents)
        {
            DeviceUId = deviceUId;
            ComponentUId = componentUId;
            InstanceName = instanceName;
            ConnectableComponents = connectableComponents;
        }
    }
}
