/*
 * Abstract value-object base for connectors, holding a connector id and the id of the component
 * connected by default. It supplies no equality attributes, so each subclass must define them.
 */
using AgentModel;

namespace ProjectTree.Application.Domain.DeviceTarget
{
    internal abstract class BaseConnector : ValueObject<BaseConnector>
    {
        internal string ConnectorId { get; }
        internal string ConnectedByDefaultComponentId { get; }

        protected BaseConnector(string connectorId, string connectedByDefaultComponentId)
        {
            ConnectorId = connectorId;
            ConnectedByDefaultComponentId = connectedByDefaultComponentId;
        }
    }
}
