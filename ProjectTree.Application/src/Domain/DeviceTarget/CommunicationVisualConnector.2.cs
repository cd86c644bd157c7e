/*
 * Visual connector whose only state is a connector id supplied by Ninject; that id is also its
 * only equality attribute.
 */
namespace ProjectTree.Application.Domain.DeviceTarget
{
    using AgentModel;
    using Ninject;
    using System.Collections.Generic;

    internal sealed class CommunicationVisualConnector : BaseVisualConnector
    {
        /// <summary>
        /// Ninject uses this constructor and fills the string from the binding named
        /// Target.Namespace.CommunicationConnectorId.
        /// </summary>
        [Inject]
        internal CommunicationVisualConnector(
            [Named(Target.Namespace.CommunicationConnectorId)] string programConnectorId) : base()
        {
            ConnectorId = programConnectorId;
        }
        internal string ConnectorId { get; }

        protected override IEnumerable<object> GetEqualityAttributes()
        {
            yield return ConnectorId;
        }
    }
}
