/*
 * Read-only views of a task and a reward. The task view exposes server ids, template chain
 * position, text fields, state, a waiting-for-reward flag and an untyped extra object. A third
 * interface reports a current count. TaskBase and RewardInfo implement the first two with settable
 * properties.
 */
namespace AlroNo
{
    //任务服务端信息,根据服务端定义的信息进行了一层包装
    public interface ITaskBase
    {
        int ServeTaskId { get; }
        int ServeTaskListId { get; }
        int ServeTaskInstId { get; }

        /// <summary>
        /// 任务模板链id
        /// </summary>
        int TaskTempleteListId { get; }
        /// <summary>
        /// 任务模板节点id
        /// </summary>
        int TaskTempleteNodeId { get; }
        /// <summary>
        /// 模板链索引
        /// </summary>
        int TaskTempleteListIndex { get; }
        string title { get; }
        string desc { get; }
        string type { get; }
        TASKSTATE CurrentState { get; }

        object ExtraData { get; }

        /// <summary>
        /// CurrentState == FINISH时, 任务完成并上交，请求奖励成功到返回奖励前这段时间，该字段值为true,其他情况该字段为false。
        /// 某某页面收到WaitingReward值为true的某任务推送后，可在此期间防止任务领取奖励，以防止找不到当前任务的错误
        /// </summary>
        bool WaitingReward { get; }
    }

    //任务奖励信息(同上)
    public interface IRewardInfo
    {
        int RewardId { get; }
        int Count { get; }
    }

    //客户端扩展信息
    public interface IConditionCurrentNum
    {
        /// <summary>
        /// Returns a count supplied by the implementing class, which decides what the number means.
        /// </summary>
        int GetNum();
    }
}
