/*
 * Domain event pairing the snapshot of an added configurator device with the exception that makes
 * it invalid, so both values reach whoever handles the event.
 */
using AgentModel;

namespace ProjectTree.Application.Domain.Events
{
    internal class InvalidConfiguratorDeviceAdded : DomainEvent
    {
        internal ConfiguratorDeviceComponentSnapshot ConfiguratorDevice { get; }

        internal Exception Error { get; }

        public InvalidConfiguratorDeviceAdded(
            ConfiguratorDeviceComponentSnapshot configuratorDevice,
            Exception error)
        {
            Error = error;
            ConfiguratorDevice = configuratorDevice;
        }
    }
}
