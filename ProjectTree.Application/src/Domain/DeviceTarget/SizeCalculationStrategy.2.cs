/*
 * Calculation strategy that adds an IO strategy name to the maximum count from its base; equality
 * compares both values.
 */
using System.Collections.Generic;

namespace ProjectTree.Application.Domain.DeviceTarget
{
    internal sealed class SizeCalculationStrategy : BaseCalculationStrategy
    {
        public SizeCalculationStrategy(int maxCount, string ioStrategy) : base(maxCount) => IoStrategy = ioStrategy;
        internal string IoStrategy { get; }

        protected override IEnumerable<object> GetEqualityAttributes()
        {
            yield return MaxCount;
            yield return IoStrategy;
        }
    }
}
