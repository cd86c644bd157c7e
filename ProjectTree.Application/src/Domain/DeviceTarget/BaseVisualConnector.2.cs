/*
 * Empty abstract value-object base that the visual connector types derive from; it holds no state.
 */
namespace ProjectTree.Application.Domain.DeviceTarget
{
    using AgentModel;

    internal abstract class BaseVisualConnector : ValueObject<BaseVisualConnector>
    {
        protected BaseVisualConnector()
        {

        }
    }
}
