/*
 * Variable connector that offers the components of a named connections group, resolved by
 * DeviceTarget the same way as for SlotConnector. It may also carry a calculation strategy, such
 * as a SizeCalculationStrategy with a maximum count. Equality covers every property, including the
 * connector id and the optional strategy.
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
        /// Empty when no calculation applies to this connector.
        /// </summary>
        internal Option<BaseCalculationStrategy> CalculationStrategy { get; }

        internal string DisplayName { get; }

        internal VarConnector(string connectorId, string connectedByDefaultComponentId, bool allowEmpty,
            string connectionsGroup, Option<BaseCalculationStrategy> calculationStrategy, string displayName)
            : base(connectorId, connectedByDefaultComponentId)
        {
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
