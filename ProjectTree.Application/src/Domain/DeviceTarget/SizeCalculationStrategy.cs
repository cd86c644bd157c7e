/*
 * Calculation strategy that adds an IoStrategy string to the base MaxCount. Equality uses both
 * values, so strategies with equal counts but different IoStrategy differ.
 */
using System.Collections.Generic;

namespace ProjectTree.Application.Domain.DeviceTarget
{
    internal sealed class SizeCalculationStrategy : BaseCalculationStrategy
    {
        public SizeCalculationStrategy(int maxCount, string ioStrategy)
            : base(maxCount)
        {
            IoStrategy = ioStrategy;
        }

        internal string IoStrategy { get; }

        protected override IEnumerable<object> GetEqualityAttributes()
        {
            yield return MaxCount;
            yield return IoStrategy;
        }
    }
}
