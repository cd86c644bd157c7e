/*
 * Variable connector with the same fields as a slot connector plus an optional calculation
 * strategy; equality covers all six values.
 */
using System.Collections.Generic;
using FunctionalProgramming;

namespace ProjectTree.Application.Domain.DeviceTarget
{
    internal sealed class VarConnector : BaseConnector
    {
        internal bool AllowEmpty { get; }
        internal string ConnectionsGroup { get; }
        /// <summary>
        /// An Option rather than null marks a connector that has no strategy. Equality compares the
        /// Option itself and so relies on Option's own equality.
        /// </summary>
        internal Option<BaseCalculationStrategy> CalculationStrategy { get; }
        internal string DisplayName { get; }

        internal VarConnector(
            string connectorId,
            string connectedByDefaultComponentId,
            bool allowEmpty,
            string connectionsGroup,
            Option<BaseCalculationStrategy> calculationStrategy,
            string displayName) : base(connectorId, connectedByDefaultComponentId)
        {
            // As with SlotConnector, the default component id is not checked here.
            AllowEmpty = allowEmpty;
            ConnectionsGroup = connectionsGroup;
            CalculationStrategy = calculationStrategy;
            DisplayName = displayName;
        }

        protected override IEnumerable<object> GetEqualityAttributes()
        {
            yield return ConnectorId;
            yield return ConnectedByDefaultComponentId;
            yield return ConnectionsGroup;
            yield return AllowEmpty;
            yield return DisplayName;
            yield return CalculationStrategy;
        }
    }
}
