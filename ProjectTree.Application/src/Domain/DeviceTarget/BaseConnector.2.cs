/*
 * Abstract value-object base for connectors, holding a connector id and, optionally, the id of a
 * component connected to it by default.
 */
namespace ProjectTree.Application.Domain.DeviceTarget
{
    using AgentModel;

    internal abstract class BaseConnector : ValueObject<BaseConnector>
    {
        internal string ConnectorId { get; }
        /// <summary>
        /// Nullable, so a connector may have no default component.
        /// </summary>
        internal string? ConnectedByDefaultComponentId { get; }

        protected BaseConnector(string connectorId, string? connectedByDefaultComponentId)
        {
            ConnectorId = connectorId;
            ConnectedByDefaultComponentId = connectedByDefaultComponentId;
        }
    }
}
