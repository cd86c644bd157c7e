/*
 * Connector placed in a slot. Besides its id and default component, it carries a connections group
 * name, a flag for whether it may stay empty, and a display name.
 */
using System.Collections.Generic;

namespace ProjectTree.Application.Domain.DeviceTarget
{
    internal sealed class SlotConnector : BaseConnector
    {
        internal string ConnectionsGroup { get; }
        internal bool AllowEmpty { get; }
        internal string DisplayName { get; }

        internal SlotConnector(
            string connectorId,
            string connectedByDefaultComponentId,
            bool allowEmpty,
            string connectionsGroup,
            string displayName) : base(connectorId, connectedByDefaultComponentId)
        {
            // Unlike FixConnector, this constructor makes no check on the default component id.
            ConnectionsGroup = connectionsGroup;
            AllowEmpty = allowEmpty;
            DisplayName = displayName;
        }

        protected override IEnumerable<object> GetEqualityAttributes()
        {
            // ConnectorId is part of equality, so two slot connectors with different ids
            // never compare equal.
            yield return ConnectorId;
            yield return ConnectedByDefaultComponentId;
            yield return ConnectionsGroup;
            yield return AllowEmpty;
            yield return DisplayName;
        }
    }
}
