/*
 * Connector that is always bound to a default component. The constructor throws
 * InvalidOperationException when that component id is null, empty or whitespace, so no instance
 * exists without one. Equality compares the connector id and the default component id.
 */
using System;
using System.Collections.Generic;

namespace ProjectTree.Application.Domain.DeviceTarget
{
    internal sealed class FixConnector : BaseConnector
    {
        public FixConnector(string connectorId, string connectedByDefaultComponentId)
            : base(connectorId, connectedByDefaultComponentId)
        {
            EnforceConnectedComponentInvariant(connectedByDefaultComponentId);
        }

        protected override IEnumerable<object> GetEqualityAttributes()
        {
            yield return ConnectorId;
            yield return ConnectedByDefaultComponentId;
        }

        private static void EnforceConnectedComponentInvariant(string connectedByDefaultComponentId)
        {
            if (string.IsNullOrWhiteSpace(connectedByDefaultComponentId))
                throw new InvalidOperationException();
        }
    }
}
