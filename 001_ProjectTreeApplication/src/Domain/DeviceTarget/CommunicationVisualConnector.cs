/*
 * Visual connector for communications that holds a single connector id. The constructor parameter
 * is named programConnectorId, but its value is stored as ConnectorId.
 */
using AgentModel;

namespace ProjectTree.Application.Domain.DeviceTarget
{
    internal sealed class CommunicationVisualConnector : BaseVisualConnector
    {
        internal string ConnectorId { get; }

        internal CommunicationVisualConnector(string programConnectorId)
        {
            ConnectorId = programConnectorId;
        }

        protected override IEnumerable<object> GetEqualityAttributes()
        {
            // ConnectorId is the only equality attribute, so two connectors with the same id
            // compare as equal.
            yield return ConnectorId;
        }
    }
}
