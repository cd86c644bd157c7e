/*
 * Visual connector that points at a device connector by its id; equality depends on that id alone.
 * DeviceTarget uses it to find the settings component of a modification.
 */
using System.Collections.Generic;

namespace ProjectTree.Application.Domain.DeviceTarget
{
    internal sealed class DeviceVisualConnector : BaseVisualConnector
    {
        internal string DeviceConnectorId { get; }

        internal DeviceVisualConnector(string deviceConnectorId)
        {
            DeviceConnectorId = deviceConnectorId;
        }

        protected override IEnumerable<object> GetEqualityAttributes()
        {
            yield return DeviceConnectorId;
        }
    }
}
