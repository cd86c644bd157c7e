/*
 * Abstract value-object base that stores a single maximum count for its calculation strategies,
 * fixed at construction.
 */
namespace ProjectTree.Application.Domain.DeviceTarget
{
    using AgentModel;

    internal abstract class BaseCalculationStrategy : ValueObject<BaseCalculationStrategy>
    {
        protected BaseCalculationStrategy(int maxCount)
        {
            MaxCount = maxCount;
        }
        internal int MaxCount { get; }
    }
}
