/*
 * Concrete calculation strategy that only stores a maximum count and uses MaxCount as its sole
 * equality attribute.
 */
namespace ProjectTree.Application.Domain.DeviceTarget
{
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
