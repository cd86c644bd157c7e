/*
 * Domain event carrying the snapshot of an added configurator device;
 * InvalidConfiguratorDeviceAdded carries the same snapshot along with an error.
 */
using AgentModel;

namespace ProjectTree.Application.Domain.Events
{
    internal class ConfiguratorDeviceAdded : DomainEvent
    {
        internal ConfiguratorDeviceComponentSnapshot ConfiguratorDevice { get; }

        public ConfiguratorDeviceAdded(ConfiguratorDeviceComponentSnapshot configuratorDevice)
        {
            ConfiguratorDevice = configuratorDevice;
        }
    }
}
