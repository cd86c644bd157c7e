/*
 * Visual connector that points at one device connector by id, with equality resting on that id
 * alone. DeviceTarget uses it to find the component that a modification connects there.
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
