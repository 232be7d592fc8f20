/*
 * Base for condition counters; each subclass's GetNum reports the current count, and
 * ConditionInfoData links it to its condition.
 */
namespace AlroNo
{
    public abstract class ConditionCurrentNumBase : IConditionCurrentNum
    {
        protected internal ConditionInfo ConditionInfoData;

        public abstract int GetNum();
    }
}
