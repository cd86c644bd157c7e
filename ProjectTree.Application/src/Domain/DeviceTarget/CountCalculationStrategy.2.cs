/*
 * Concrete calculation strategy that carries only a maximum count, and MaxCount is its sole
 * equality attribute.
 */
namespace ProjectTree.Application.Domain.DeviceTarget
{
    using AgentModel;
    using System.Collections.Generic;

    internal sealed class CountCalculationStrategy : BaseCalculationStrategy
    {
        public CountCalculationStrategy(int maxCount) : base(maxCount)
        {
        }

        protected override IEnumerable<object> GetEqualityAttributes()
        {
            yield return MaxCount;
        }
    }
}
