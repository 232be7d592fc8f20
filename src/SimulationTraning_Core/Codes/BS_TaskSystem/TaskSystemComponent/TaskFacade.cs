namespace AlroNo
{
    // 任务的枚举
    public enum TASKSTATE
    {
        LOCK = -1, // 不能接的任务
        UNLOCK = 0, // 可以接的任务
        START = 1, // 可以提交的任务,
        FINISH = 2, // 任务已经提交
        RECEIVEDAWARD = 3, // 奖励已经领取
        /// <summary>
        /// Numerically highest, so value comparisons rank it after RECEIVEDAWARD.
        /// </summary>
        DEFAULT = 4, // 如果任务表未配置某个模块任务，任务表每个task进度默认状态。
    }

    public delegate void TaskFacadeCB();
}
