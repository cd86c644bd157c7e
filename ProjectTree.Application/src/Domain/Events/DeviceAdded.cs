/*
 * Domain event carrying the snapshot of a device added to the project tree.
 */
using AgentModel;

namespace ProjectTree.Application.Domain.Events
{
    internal sealed class DeviceAdded : DomainEvent
    {
        public DeviceComponentSnapshot Device { get; }

        internal DeviceAdded(DeviceComponentSnapshot deviceComponent)
        {
            Device = deviceComponent;
        }
    }
}
