/*
 * Visual connector for a POU, identified by one connector id. DeviceTarget's constructor allows at
 * most one instance per target.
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
