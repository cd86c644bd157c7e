/*
 * Abstract value-object base for visual connectors that holds no data of its own.
 */
using AgentModel;

namespace ProjectTree.Application.Domain.DeviceTarget
{
    internal abstract class BaseVisualConnector : ValueObject<BaseVisualConnector>
    {
        protected BaseVisualConnector()
        {
        }
    }
}
