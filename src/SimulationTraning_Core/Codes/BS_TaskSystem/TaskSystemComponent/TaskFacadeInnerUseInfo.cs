/*
 * Defines the client-side task model and the helper structures around it. TaskBase wraps server
 * task data with template ids, a state and one ProcessBase per state. ChangeToProcess sets the
 * state, exits the old process and enters the new one. TaskCheckHelper indexes a task list by
 * server and template ids, and lookups prefer server ids. FullTaskInfo owns task lists and caches,
 * sorts tasks with TaskComparer and resets every held task in Clear. Both places that set the
 * state refuse a change from FINISH back to START.
 */
using System.Collections.Generic;

//这些数据结构是提供给TaskFacade内部以及TaskFacade的无参数回调传递数据用的

namespace AlroNo
{
    //辅助TaskFacade用的根据节点id查询TaskList和Task
    internal class TaskCheckHelper
    {
        /// <summary>
        /// Builds four lookup maps in one pass over the list. A null list leaves every map empty.
        /// Ids of zero or below are never stored. A later task with the same id overwrites an
        /// earlier one.
        /// </summary>
        public TaskCheckHelper(List<TaskBase> taskList)
        {

            if (null != taskList)
            {
                foreach (TaskBase task in taskList)
                {
                    if (task.TaskTempleteNodeId > 0)
                    {
                        //是模板游戏节点id,保存加速查询
                        m_MapByTemplateNodeId[task.TaskTempleteNodeId] = task;
                    }
                    if (task.ServeTaskId > 0)
                    {
                        //是服务端任务Id，保存加速查询
                        m_MapByServerNodeId[task.ServeTaskId] = task;
                    }
                    // Only the node at index 0 of a chain goes into the chain maps, so
                    // GetFirstTaskByLinkId returns that node.
                    if (task.TaskTempleteListIndex == 0)
                    {
                        //是初始任务，任务链Id加速查询
                        if (task.ServeTaskListId > 0)
                        {
                            m_FirstTaskMapByServerListId[task.ServeTaskListId] = task;
                        }

                        if (task.TaskTempleteListId > 0)
                        {
                            m_FirstTaskMapByTemplateListId[task.TaskTempleteListId] = task;
                        }
                    }
                }
            }


        }

        //根据任务节点Id查询任务
        public TaskBase CheckByNodeId(int id)
        {
            // The constructor never stores ids of zero or below, so such ids return null at once.
            if (id <= 0)
            {
                return null;
            }

            // Server ids are checked before template ids. Example: if id 5 is the ServeTaskId of
            // task A and the TaskTempleteNodeId of task B, A is returned.
            if (m_MapByServerNodeId.ContainsKey(id))
            {
                return m_MapByServerNodeId[id];
            }

            if (m_MapByTemplateNodeId.ContainsKey(id))
            {
                return m_MapByTemplateNodeId[id];
            }

            return null;
        }

        //根据任务链Id查找任务链第一个任务
        public TaskBase GetFirstTaskByLinkId(int id)
        {
            if (id <= 0)
            {
                return null;
            }

            // Uses the same order as CheckByNodeId: server chain ids first, then template chain
            // ids.
            if (m_FirstTaskMapByServerListId.ContainsKey(id))
            {
                return m_FirstTaskMapByServerListId[id];
            }

            if (m_FirstTaskMapByTemplateListId.ContainsKey(id))
            {
                return m_FirstTaskMapByTemplateListId[id];
            }

            return null;
        }
        /// <summary>
        /// Keyed by ServeTaskId. The next map is keyed by TaskTempleteNodeId.
        /// </summary>
        private Dictionary<int, TaskBase> m_MapByServerNodeId = new Dictionary<int, TaskBase>();

        private Dictionary<int, TaskBase> m_MapByTemplateNodeId = new Dictionary<int, TaskBase>();

        /// <summary>
        /// These two maps hold only chain-start nodes, keyed by server and template chain id
        /// respectively.
        /// </summary>
        private Dictionary<int, TaskBase> m_FirstTaskMapByServerListId = new Dictionary<int, TaskBase>();
        private Dictionary<int, TaskBase> m_FirstTaskMapByTemplateListId = new Dictionary<int, TaskBase>();
    }

    /// <summary>
    /// TaskIds is not initialized here, so it stays null until assigned.
    /// </summary>
    public class TaskListInfo
    {
        public int TaskListId;
        public List<int> TaskIds;
    }

    public class TaskList
    {
        public string appId;
        public List<TaskListInfo> TaskLists = new List<TaskListInfo>();
    }

    //辅助TaskFacade排序
    public class FullTaskInfo
    {
        /// <summary>
        /// Tasks are reset before the lists are emptied, because afterwards they can no longer be
        /// reached from here. A task held in both lists is cleared twice.
        /// </summary>
        public void Clear()
        {
            foreach (TaskBase t in allTask)
            {
                t.Clear();
            }

            foreach (TaskBase t in dealWithTaskList)
            {
                t.Clear();
            }

            allTask.Clear();
            dealWithTaskList.Clear();

            cacheTaskInstPush.Clear();

            cacheUnlockTask.Clear();
        }

        /// <summary>
        /// Sorts in place with the shared TaskComparer instance.
        /// </summary>
        public static void sortTask(List<TaskBase> list)
        {
            list.Sort(TaskComparer.single);
        }

        /// <summary>
        /// A null comparer leaves the list in its current order.
        /// </summary>
        public static void sortTask(List<TaskBase> list, IComparer<TaskBase> comparer)
        {
            if (null == comparer)
            {
                return;
            }

            list.Sort(comparer);
        }

        public List<TaskBase> allTask = new List<TaskBase>();

        //可以领取奖励或者跳转寻路处理的任务节点
        public List<TaskBase> dealWithTaskList = new List<TaskBase>();

        //缓存关联解锁任务前置要求
        public Dictionary<string, string> cacheUnlockTask = new Dictionary<string, string>();

        // 缓存任务状态改变
        public Dictionary<int, ServerMsg.Push.TaskInst> cacheTaskInstPush = new Dictionary<int, ServerMsg.Push.TaskInst>();

        //任务排序，需要按优先级排序
        public class TaskComparer : IComparer<TaskBase>
        {
            /// <summary>
            /// The comparer keeps no state, so one shared instance serves every sort.
            /// </summary>
            public static TaskComparer single = new TaskComparer();

            /// <summary>
            /// Sorts by state value, highest first, then by template node id, lowest first.
            /// Example: FINISH against RECEIVEDAWARD compares 99 with 3, so the finished task comes
            /// first. Two START tasks with node ids 12 and 7 put 7 first. Equal state and node id
            /// return 0.
            /// </summary>
            public int Compare(TaskBase t1, TaskBase t2)
            {
                if (StateSortValue(t1) > StateSortValue(t2))
                {
                    return -1;
                }
                else if (StateSortValue(t1) < StateSortValue(t2))
                {
                    return 1;
                }
                else
                {
                    if (t1.TaskTempleteNodeId > t2.TaskTempleteNodeId)
                    {
                        return 1;
                    }
                    else if (t1.TaskTempleteNodeId < t2.TaskTempleteNodeId)
                    {
                        return -1;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }

            /// <summary>
            /// Maps FINISH to 99, lifting it above every other state. Other states use their enum
            /// value, so the order runs FINISH, DEFAULT, RECEIVEDAWARD, START, UNLOCK, with LOCK
            /// (-1) last.
            /// </summary>
            private int StateSortValue(TaskBase task)
            {
                if (task.CurrentState == TASKSTATE.FINISH)
                {
                    return 99;
                }
                else
                {
                    return (int)task.CurrentState;
                }
            }

            public TaskComparer()
            {

            }
        }
    }

    //任务奖励信息（对服务端对象的一层封装）
    public class RewardInfo : IRewardInfo
    {
        public int RewardId { get; set; }
        public int Count { get; set; }
    }

    //任务信息（对服务端对象的一层封装，里边包含了本地对服务端扩展的逻辑）
    public class TaskBase : ITaskBase
    {
        /// <summary>
        /// Starts at LOCK and is written only through the CurrentState setter.
        /// </summary>
        private TASKSTATE m_CurrentState = TASKSTATE.LOCK;

        // 任务存储进度信息
        public int ServeTaskId { get; set; }

        public int ServeTaskListId { get; set; }
        public int ServeTaskInstId { get; set; }

        // 任务模板配置进度信息
        public int TaskTempleteListId { get; set; }
        public int TaskTempleteNodeId { get; set; }
        /// <summary>
        /// Position of the node inside its template chain. TaskCheckHelper treats 0 as the chain's
        /// first node.
        /// </summary>
        public int TaskTempleteListIndex { get; set; }

        /// <summary>
        /// Not created here. It stays null until assigned, and Clear sets it back to null.
        /// </summary>
        public ExtraInfo ExtraInfo;

        public string title { get; set; }

        public string desc { get; set; }

        public string type { get; set; }

        public bool WaitingReward { get; set; }

        public TASKSTATE CurrentState
        {
            get
            {
                return m_CurrentState;
            }

            // A rejected change is logged and dropped, so the old value stays and no exception
            // reaches the caller.
            set
            {
                if (!CheckSettingStateOK(m_CurrentState, value))
                {
                    UnityEngine.Debug.LogError("TaskBase CurrentState Error Finshed First:" + TaskTempleteListId + ";" + TaskTempleteNodeId);
                    return;
                }

                m_CurrentState = value;
            }
        }

        public object ExtraData { get; set; }

        /// <summary>
        /// The only forbidden transition is FINISH to START. Every other pair is allowed, including
        /// setting the same state again.
        /// </summary>
        private static bool CheckSettingStateOK(TASKSTATE oldValue, TASKSTATE newValue)
        {
            //已完成的任务不能回到开始状态
            if (oldValue == TASKSTATE.FINISH && newValue == TASKSTATE.START)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The state check runs first, so a rejected change leaves both the state and the process
        /// untouched. Otherwise the state is set, the old process gets OnExit, and the new one gets
        /// an owner if it lacks one, then OnEnter and OnUpdate.
        /// </summary>
        public void ChangeToProcess(TASKSTATE pTaskState)
        {
            if (!CheckSettingStateOK(CurrentState, pTaskState))
            {
                UnityEngine.Debug.LogError("TaskBase CurrentState Error Finshed First 2:" + TaskTempleteListId + ";" + TaskTempleteNodeId);
                return;
            }

            ProcessBase newProcess = null;
            CurrentState = pTaskState;
            // LOCK and DEFAULT match no case, so newProcess stays null. Any current process is
            // then exited and none is entered.
            switch (pTaskState)
            {
                case TASKSTATE.UNLOCK:
                    newProcess = UnlockProcess;
                    break;
                case TASKSTATE.START:
                    newProcess = StartProcess;
                    break;
                case TASKSTATE.FINISH:
                    newProcess = FinishProcess;
                    break;
                case TASKSTATE.RECEIVEDAWARD:
                    newProcess = ReceiveRewardProcess;
                    break;
            }

            // Moving to a state whose process is already current does nothing, so OnEnter is not
            // repeated.
            if (CurrentProcess == newProcess)
            {
                // 不做任何处理
                return;
            }

            if (null != CurrentProcess)
            {
                CurrentProcess.OnExit();
            }

            CurrentProcess = newProcess;
            if (null == CurrentProcess)
            {
                return;
            }

            // Sets the owner only when it is missing, leaving an owner set elsewhere in place.
            if (CurrentProcess.taskBase == null)
            {
                CurrentProcess.taskBase = this;
            }

            CurrentProcess.OnEnter();
            // The new process gets one update as soon as it is entered.
            CurrentProcess.OnUpdate();
        }

        /// <summary>
        /// Returns the task to a blank LOCK state. Fields are reset, both lists are emptied, each
        /// process gets OnClear, and then every process reference is dropped. When the current
        /// process is also one of the four state processes, it receives OnClear twice.
        /// </summary>
        public void Clear()
        {
            ServeTaskId = 0;
            ServeTaskListId = 0;
            ServeTaskInstId = 0;
            TaskTempleteListId = 0;
            TaskTempleteNodeId = 0;
            WaitingReward = false;
            title = string.Empty;
            desc = string.Empty;
            type = string.Empty;
            RewardInfoList.Clear();
            ConditionInfoList.Clear();
            // The state check always accepts LOCK, so this assignment cannot be rejected.
            CurrentState = TASKSTATE.LOCK;

            if (null != CurrentProcess)
            {
                CurrentProcess.OnClear();
            }
            if (null != UnlockProcess)
            {
                UnlockProcess.OnClear();
            }
            if (null != StartProcess)
            {
                StartProcess.OnClear();
            }
            if (null != FinishProcess)
            {
                FinishProcess.OnClear();
            }
            if (null != ReceiveRewardProcess)
            {
                ReceiveRewardProcess.OnClear();
            }

            ExtraInfo = null;
            CurrentProcess = null;
            UnlockProcess = null;
            StartProcess = null;
            FinishProcess = null;
            ReceiveRewardProcess = null;
        }

        //任务状态流转配置（包装完成度条件）
        public ProcessBase CurrentProcess;
        /// <summary>
        /// These are supplied from outside. ChangeToProcess picks one by state, and a null entry
        /// means that state runs no process.
        /// </summary>
        public ProcessBase UnlockProcess;
        public ProcessBase StartProcess;
        public ProcessBase FinishProcess;
        public ProcessBase ReceiveRewardProcess;
        /// <summary>
        /// Filled from outside. Clear empties both lists but keeps the list objects.
        /// </summary>
        public List<ConditionInfo> ConditionInfoList = new List<ConditionInfo>();
        public List<RewardInfo> RewardInfoList = new List<RewardInfo>();
    }
}
