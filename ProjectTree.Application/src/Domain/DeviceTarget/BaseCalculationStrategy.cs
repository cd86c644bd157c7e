/*
 * Abstract value-object base that holds a maximum count; subclasses such as
 * CountCalculationStrategy supply the equality attributes.
 */
using AgentModel;

namespace ProjectTree.Application.Domain.DeviceTarget
{
    internal abstract class BaseCalculationStrategy : ValueObject<BaseCalculationStrategy>
    {
        protected BaseCalculationStrategy(int maxCount)
        {
            MaxCount = maxCount;
        }
        internal int MaxCount { get; }
    }
}
