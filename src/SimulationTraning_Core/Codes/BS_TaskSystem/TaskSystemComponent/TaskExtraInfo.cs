/*
 * Holds extra settings for one task node: a client shielding flag, starting false, and integer and
 * string parameter lists, starting empty.
 */
using System.Collections.Generic;

namespace AlroNo
{
    public class ExtraInfo
    {
        //客户端任务屏蔽标记, true-真正完成任务时忽略掉; false-直接完成任务请求到达服务端
        public bool ShieldedByClient = false;

        // 任务节点策划配置的int自定义参数列表
        public List<int> IntParams = new List<int>();

        // 任务节点策划配置的str自定义参数列表
        public List<string> StrParams = new List<string>();
    }
}
