/*
 * Visual connector that groups connector ids under one group id. DeviceTarget requires these group
 * ids to be unique and finds a connector by its group id.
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
            // ToArray takes a copy, so later changes to the source sequence do not reach
            // ConnectorIds.
            ConnectorIds = connectorIds.ToArray();
        }

        /// <summary>
        /// Ids are compared in stored order, so the same ids in a different order make two
        /// connectors unequal.
        /// </summary>
        protected override IEnumerable<object> GetEqualityAttributes()
        {
            yield return GroupUniqueId;

            foreach (string connectorId in ConnectorIds)
            {
                yield return connectorId;
            }
        }
    }
}
