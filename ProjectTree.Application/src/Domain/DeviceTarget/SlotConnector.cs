/*
 * Slot connector that offers the components of a named connections group.
 * DeviceTarget.FindConnectableComponentsBy passes ConnectionsGroup to FindRecursive to expand it
 * into components. Equality compares the connector id, the default component, the group, AllowEmpty
 * and DisplayName.
 */
using System.Collections.Generic;

namespace ProjectTree.Application.Domain.DeviceTarget
{
    internal sealed class SlotConnector : BaseConnector
    {
        /// <summary>
        /// Must name a Group known to the DeviceTarget. An unknown name simply yields no
        /// connectable components.
        /// </summary>
        internal string ConnectionsGroup { get; }
        internal bool AllowEmpty { get; }
        internal string DisplayName { get; }

        internal SlotConnector(
            string connectorId,
            string connectedByDefaultComponentId,
            bool allowEmpty,
            string connectionsGroup,
            string displayName
        )
            : base(connectorId, connectedByDefaultComponentId)
        {
            ConnectionsGroup = connectionsGroup;
            AllowEmpty = allowEmpty;
            DisplayName = displayName;
        }

        protected override IEnumerable<object> GetEqualityAttributes()
        {
            yield return ConnectorId;
            yield return ConnectedByDefaultComponentId;
            yield return ConnectionsGroup;
            yield return AllowEmpty;
            yield return DisplayName;
        }
    }
}
