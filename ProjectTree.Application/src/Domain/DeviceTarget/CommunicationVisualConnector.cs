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
        /// <summary>
        /// The communications core source file the target names, relative to the project folder;
        /// null when it names none. Its folder becomes a source folder of a new project.
        /// </summary>
        internal string CoreFilePath { get; }

        internal CommunicationVisualConnector(string programConnectorId, string coreFilePath = null)
        {
            ConnectorId = programConnectorId;
            CoreFilePath = coreFilePath;
        }

        protected override IEnumerable<object> GetEqualityAttributes()
        {
            // ConnectorId is the only equality attribute, so two connectors with the same id
            // compare as equal.
            yield return ConnectorId;
        }
    }
}
