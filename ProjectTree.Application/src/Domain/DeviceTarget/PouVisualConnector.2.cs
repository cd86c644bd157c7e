/*
 * Visual connector for program units that refers to one connector id. Equality depends on that id
 * alone, and DeviceTarget accepts at most one such connector.
 */
using System.Collections.Generic;

namespace ProjectTree.Application.Domain.DeviceTarget
{
    internal sealed class PouVisualConnector : BaseVisualConnector
    {
        internal string ConnectorId { get; }

        internal PouVisualConnector(string connectorId)
        {
            ConnectorId = connectorId;
        }

        protected override IEnumerable<object> GetEqualityAttributes()
        {
            yield return ConnectorId;
        }
    }
}
