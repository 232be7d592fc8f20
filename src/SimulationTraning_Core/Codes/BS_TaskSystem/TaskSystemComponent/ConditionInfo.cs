/*
 * Holds one task condition: a description, the owning node id, the target TotalNum, a CurrentNum
 * capped at that target, an optional NumChecker that supplies the count, and extra int and string
 * parameters.
 */
using System.Collections.Generic;

namespace AlroNo
{
    public class ConditionInfo
    {
        public string Desc;
        public int TaskNodeId = 0;
        public IConditionCurrentNum NumChecker = null;
        public int TotalNum = 0;
        public int CurrentNum = 0;
        public List<int> IntParams = new List<int>();
        public List<string> StrParams = new List<string>();
    }
}
