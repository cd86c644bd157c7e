/*
 * Domain event whose only data is the snapshot of the device component that was added.
 */
namespace ProjectTree.Application.Domain.Events
{
    using AgentModel;

    internal sealed class DeviceAdded : DomainEvent
    {
        internal DeviceAdded(DeviceComponentSnapshot deviceComponent)
        {
            Device = deviceComponent;
        }

        public DeviceComponentSnapshot Device { get; }
    }
}
