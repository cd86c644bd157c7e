/*
 * Domain event for a program organisation unit added under a device, carrying the device and
 * component identifiers, the instance name and the components that can connect to it.
 */
using AgentModel;
using ProjectTree.Application.Domain.Project;
using System.Collections.Immutable;

namespace ProjectTree.Application.Domain.Events
{
    internal sealed class PouAdded : DomainEvent
    {
        internal Guid DeviceUId { get; }
        internal Guid ComponentUId { get; }
        internal string InstanceName { get; }
        /// <summary>
        /// ImmutableArray is a struct, so a default value passed here has IsDefault true and throws
        /// when enumerated.
        /// </summary>
        internal ImmutableArray<ConnectableComponent> ConnectableComponents { get;}

        internal PouAdded(
            Guid deviceUId, 
            Guid componentUid, 
            string instanceName,
            ImmutableArray<ConnectableComponent> connectableComponents)
        {
            DeviceUId = deviceUId;
            ComponentUId = componentUid;
            InstanceName = instanceName;
            ConnectableComponents = connectableComponents;
        }
    }
}
