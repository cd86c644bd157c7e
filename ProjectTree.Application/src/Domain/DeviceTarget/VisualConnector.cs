/*
 * Visual connector grouping several connector ids under one group id. DeviceTarget requires that
 * id to be unique among its VisualConnectors.
 */
using System.Collections.Generic;
using System.Linq;

namespace ProjectTree.Application.Domain.DeviceTarget
{
    internal sealed class VisualConnector : BaseVisualConnector
    {
        internal string GroupUniqueId { get; }
        internal string[] ConnectorIds { get; }

        internal VisualConnector(string groupUniqueId, IEnumerable<string> connectorIds)
        {
            GroupUniqueId = groupUniqueId;
            // ToArray copies the sequence, so later changes to the caller's collection do not
            // affect this connector.
            ConnectorIds = connectorIds.ToArray();
        }

        protected override IEnumerable<object> GetEqualityAttributes()
        {
            yield return GroupUniqueId;
            foreach (var connectorId in ConnectorIds)
                yield return connectorId;
        }
    }
}
