/*
 * Holds three task event names as string constants, each valued as its own identifier.
 */
namespace AlroNo
{
    //任务的事件监听
    public class TaskEvent
    {
        public const string TASKEVENT_START = "TASKEVENT_START";//任务开始
        public const string TASKEVENT_FINISH = "TASKEVENT_FINISH";//任务结束
        public const string TASKEVENT_RECEIVEREWARD = "TASKEVENT_RECEIVEREWARD";//任务领取奖励

    }

}
