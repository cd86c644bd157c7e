/*
 * Connector whose default connected component must be given.
 */
using System;
using System.Collections.Generic;

namespace ProjectTree.Application.Domain.DeviceTarget
{
    internal sealed class FixConnector : BaseConnector
    {
        public FixConnector(string connectorId, string connectedByDefaultComponentId) : base(connectorId, connectedByDefaultComponentId)
        {
            // A null, empty or whitespace-only default component id throws
            // InvalidOperationException, so every FixConnector has a default component.
            EnforceConnectedComponentInvariant(connectedByDefaultComponentId);
        }

        /// <summary>
        /// Equality covers both the connector id and the default component id.
        /// </summary>
        protected override IEnumerable<object> GetEqualityAttributes()
        {
            yield return ConnectorId;
            yield return ConnectedByDefaultComponentId;
        }

        private static void EnforceConnectedComponentInvariant(string connectedByDefaultComponentId)
        {
            if (string.IsNullOrWhiteSpace(connectedByDefaultComponentId))
            {
                throw new InvalidOperationException();
            }
        }
    }
}
