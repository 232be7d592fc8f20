/*
 * Keeps a client-side model of tasks and syncs it with the server. Init parses a task-definition
 * JSON array and a task-list JSON into TaskBase objects in FullTaskInfo.allTask, builds condition
 * counters and the four stage processes by reflection, and subscribes to two push routes. Load,
 * start, give-up, finish and reward responses, and pushes, set each task's state and server ids,
 * add it to dealWithTaskList, and pass through TaskDataInnerUpdate. That method refreshes
 * condition counts, calls ChangeToProcess, broadcasts events and invokes taskDataUpdateCb.
 * Requests go out only after a complete Init, and Quit undoes everything Init set up.
 */
using GameNetClient;
using HTTPClient;
using LitJson;
using quest.roleTaskHandler;
using ServerMsg.Push;
using System;
using System.Collections.Generic;

namespace AlroNo
{
    public class TaskSystemFacade
    {
        /// <summary>
        /// Separator in the type descriptor strings for condition counters and stage processes; a
        /// condition descriptor is used only when it splits into exactly three parts, and process
        /// descriptors are read as parts 0 to 2.
        /// </summary>
        public const char ClassSplit = '|';
        /// <summary>
        /// Receives each progress push's dataType and raw data list unchanged; the facade keeps
        /// none of this payload itself.
        /// </summary>
        public Action<int, List<JsonData>> taskProgressDataUpdateCb;
        /// <summary>
        /// Called after every state change handled by TaskDataInnerUpdate with the template node
        /// id, the new state and an optional list id (null for instance updates).
        /// </summary>
        public Action<int, TASKSTATE, int?> taskDataUpdateCb;
        /// <summary>
        /// Shared store: allTask holds every parsed task, dealWithTaskList the tasks the server has
        /// reported on, and the caches keep server entries that matched no parsed task.
        /// </summary>
        public FullTaskInfo FullTaskInfo = new FullTaskInfo();
        /// <summary>
        /// Becomes true only at the very end of a full Init and false again in Quit; every request
        /// method is a no-op while it is false.
        /// </summary>
        protected bool m_InitOK = false;
        /// <summary>
        /// Parsed task-list config; each entry maps a list id to its ordered TaskIds, used for list
        /// indexes and for finding a list's first task.
        /// </summary>
        protected TaskList taskList;

        #region serve接口

        protected RoleTaskHandlerService roleTaskHandlerService;
        protected PushService pushService;

        /// <summary>
        /// role_id and tenantId are formatted into the push routes; they must keep the values used
        /// at subscribe time until Quit unsubscribes.
        /// </summary>
        protected ulong role_id = 0;
        protected string tenantId = string.Empty;
        protected string appId = string.Empty;

        /// <summary>
        /// Forwards the progress push as-is; no task state changes here.
        /// </summary>
        protected void OnTaskProgressDataUpdate(update_task_process_dataPush pushData)
        {
            if (taskProgressDataUpdateCb != null)
            {
                taskProgressDataUpdateCb(pushData.dataType, pushData.data);
            }
        }

        /// <summary>
        /// Applies a task-data push in two passes: list ids that became available, then task
        /// instances with their status. Every matched task is kept in dealWithTaskList and goes
        /// through TaskDataInnerUpdate, so condition counts, processes, broadcasts and
        /// taskDataUpdateCb follow each change.
        /// </summary>
        protected void OnTaskDataUpdate(update_task_dataPush pushData)
        {
            if (pushData.data.arr_task_id != null)
            {
                TaskCheckHelper allTaskHelper = new TaskCheckHelper(FullTaskInfo.allTask);
                TaskCheckHelper dealWithTaskHelper = new TaskCheckHelper(FullTaskInfo.dealWithTaskList);
                foreach (string taskListId in pushData.data.arr_task_id)
                {
                    int listId = 0;
                    // A non-numeric entry parses to 0 and then matches whatever the helper returns
                    // for link id 0.
                    int.TryParse(taskListId, out listId);
                    TaskBase taskBase = allTaskHelper.GetFirstTaskByLinkId(listId);
                    if (taskBase != null)
                    {
                        // The pushed list id becomes the server list id that StartTaskByListId
                        // later sends as task_id.
                        taskBase.ServeTaskListId = listId;
                        taskBase.CurrentState = TASKSTATE.UNLOCK;
                        // Adds the task only once, so repeated pushes for the same node do not
                        // duplicate it.
                        if (dealWithTaskHelper.CheckByNodeId(taskBase.TaskTempleteNodeId) == null)
                        {
                            FullTaskInfo.dealWithTaskList.Add(taskBase);
                        }

                        // Passes the pushed list id as the callback's list argument; UNLOCK has no
                        // broadcast case, so only the callback fires.
                        TaskDataInnerUpdate(taskBase.TaskTempleteNodeId, taskBase.CurrentState, listId);
                    }
                }
            }

            if (pushData.data.arr_task_inst != null)
            {
                TaskCheckHelper allTaskHelper = new TaskCheckHelper(FullTaskInfo.allTask);
                TaskCheckHelper dealWithTaskHelper = new TaskCheckHelper(FullTaskInfo.dealWithTaskList);
                foreach (TaskInstPush taskInstPush in pushData.data.arr_task_inst)
                {
                    TaskBase taskBase = allTaskHelper.CheckByNodeId(taskInstPush.taskNodeId);
                    if (taskBase != null)
                    {
                        // The pushed int status is cast straight to TASKSTATE and the instance id
                        // is stored as ServeTaskInstId.
                        SetTaskDynamicInfo(taskBase, taskInstPush.taskNodeStatus, taskInstPush.id);
                        if (dealWithTaskHelper.CheckByNodeId(taskBase.TaskTempleteNodeId) == null)
                        {
                            FullTaskInfo.dealWithTaskList.Add(taskBase);
                        }

                        // The event broadcast is skipped when the pushed state is RECEIVEDAWARD,
                        // but taskDataUpdateCb still fires.
                        TaskDataInnerUpdate(taskBase.TaskTempleteNodeId, taskBase.CurrentState, null, taskBase.CurrentState != TASKSTATE.RECEIVEDAWARD);
                    }
                }
            }
        }

        /// <summary>
        /// Common end step for every state change. Condition counts are refreshed first, so the
        /// process entered by ChangeToProcess and the callback both see current CurrentNum values.
        /// </summary>
        private void TaskDataInnerUpdate(int pTaskTempleteNodeId, TASKSTATE pType, int? pTaskList, bool sendBroadcast = true)
        {
            RefreshConditonInfo();
            // Looks the task up by template node id alone; callers pass the TaskTempleteNodeId of
            // a task they already found.
            TaskBase taskBase = FullTaskInfo.allTask.Find((TaskBase p) => p.TaskTempleteNodeId == pTaskTempleteNodeId);
            taskBase.ChangeToProcess(pType);
            if (sendBroadcast)
            {
                // LOCK and UNLOCK send nothing; START, FINISH and RECEIVEDAWARD each broadcast
                // their event with the node id, and any other value falls through silently.
                switch (pType)
                {
                    case TASKSTATE.LOCK:
                    case TASKSTATE.UNLOCK:
                        break;
                    case TASKSTATE.START:
                        MessageHelper.BroadcastMsg(TaskEvent.TASKEVENT_START, taskBase.TaskTempleteNodeId);
                        break;
                    case TASKSTATE.FINISH:
                        MessageHelper.BroadcastMsg(TaskEvent.TASKEVENT_FINISH, taskBase.TaskTempleteNodeId);
                        break;
                    case TASKSTATE.RECEIVEDAWARD:
                        MessageHelper.BroadcastMsg(TaskEvent.TASKEVENT_RECEIVEREWARD, taskBase.TaskTempleteNodeId);
                        break;
                }
            }

            if (taskDataUpdateCb != null)
            {
                taskDataUpdateCb(pTaskTempleteNodeId, pType, pTaskList);
            }
        }
        #endregion

        #region 初始化和退出处理

        /// <summary>
        /// Resets the facade to its pre-Init state: drops all callback handlers, services and ids,
        /// unsubscribes the push routes, clears FullTaskInfo and clears m_InitOK. Safe to call
        /// repeatedly, since each step checks for null or just reassigns.
        /// </summary>
        public void Quit()
        {
            if (taskDataUpdateCb != null)
            {
                // Each handler is removed one by one from the invocation list before the field is
                // nulled.
                Delegate[] invocationList = taskDataUpdateCb.GetInvocationList();
                foreach (Delegate handler in invocationList)
                {
                    taskDataUpdateCb = (Action<int, TASKSTATE, int?>)Delegate.Remove(taskDataUpdateCb, handler);
                }
                taskDataUpdateCb = null;
            }

            if (taskProgressDataUpdateCb != null)
            {
                Delegate[] invocationList = taskProgressDataUpdateCb.GetInvocationList();
                foreach (Delegate handler in invocationList)
                {
                    taskProgressDataUpdateCb = (Action<int, List<JsonData>>)Delegate.Remove(taskProgressDataUpdateCb, handler);
                }
                taskProgressDataUpdateCb = null;
            }

            taskList = null;
            roleTaskHandlerService = null;
            if (pushService != null)
            {
                // Routes are formatted with the same arguments Init used, so the unsubscribe
                // targets the subscribed routes; role_id and tenantId are reset only afterwards.
                pushService.UnSubscribe_update_task_dataPush(OnTaskDataUpdate, string.Format(new update_task_dataPush().route, role_id));
                pushService.UnSubscribe_update_task_progress_dataPush(OnTaskProgressDataUpdate, string.Format(new update_task_process_dataPush().route, tenantId, role_id));
            }
            pushService = null;
            role_id = 0uL;
            tenantId = string.Empty;
            appId = string.Empty;
            FullTaskInfo.Clear();
            m_InitOK = false;
        }

        /// <summary>
        /// Builds the whole task model from the two JSON strings and connects to the server.
        /// Calling Quit first makes a second Init start from empty state. If either string is empty
        /// after trimming, it returns with m_InitOK false, so every request method stays inert.
        /// </summary>
        public void Init(string pTaskInfoData, string pTaskListData, string pTenantId, string pAppId, ulong pRoleId, string netClientKey = "3DLearningSpace_MQTTHttpClient")
        {
            Quit();
            pTaskInfoData = pTaskInfoData.Trim();
            pTaskListData = pTaskListData.Trim();
            if (string.IsNullOrEmpty(pTaskInfoData) || string.IsNullOrEmpty(pTaskListData))
            {
                return;
            }

            tenantId = pTenantId;
            role_id = pRoleId;
            taskList = JsonMapper.ToObject<TaskList>(pTaskListData);
            // An empty or null pAppId falls back to the appId stored in the task-list JSON.
            if (string.IsNullOrEmpty(pAppId))
            {
                appId = taskList.appId;
            }
            else
            {
                appId = pAppId;
            }

            // Each item must have Id, CommonInfo (title, desc, Type) and the four process entries,
            // each with type and params; missing required keys are not guarded.
            foreach (JsonData item in JsonMapper.ToObject(pTaskInfoData))
            {
                TaskBase tempTaskBase = new TaskBase();
                int nodeId = 0;
                // A non-numeric Id leaves node id 0, which GetTaskBase can never match because it
                // rejects ids of 0 or less.
                int.TryParse(item["Id"].ToString(), out nodeId);
                tempTaskBase.TaskTempleteNodeId = nodeId;
                // Scans every list, so if a node id appears in several lists the last match sets
                // the index and list id; a node in no list keeps whatever defaults TaskBase has.
                foreach (TaskListInfo taskListInfo in taskList.TaskLists)
                {
                    int listIndex = taskListInfo.TaskIds.FindIndex((int data) => data == tempTaskBase.TaskTempleteNodeId);
                    if (listIndex >= 0)
                    {
                        tempTaskBase.TaskTempleteListIndex = listIndex;
                        tempTaskBase.TaskTempleteListId = taskListInfo.TaskListId;
                    }
                }

                // Every task starts LOCK; only server data moves it on.
                tempTaskBase.CurrentState = TASKSTATE.LOCK;
                tempTaskBase.title = item["CommonInfo"]["title"].ToString();
                tempTaskBase.desc = item["CommonInfo"]["desc"].ToString();
                tempTaskBase.type = item["CommonInfo"]["Type"].ToString();
                // Two condition formats: a Conditions array with one entry per condition, or a
                // single condition built from descCondition, IConditionCurrentNum and sum.
                if (item["CommonInfo"].ContainsKey("Conditions"))
                {
                    foreach (JsonData condition in item["CommonInfo"]["Conditions"])
                    {
                        ConditionInfo conditionInfo = new ConditionInfo();
                        int totalNum = 0;
                        // A non-numeric TotalNum leaves 0, and RefreshConditonInfo then caps every
                        // count at 0.
                        int.TryParse(condition["TotalNum"].ToString(), out totalNum);
                        conditionInfo.Desc = condition["Desc"].ToString();
                        conditionInfo.TaskNodeId = nodeId;
                        conditionInfo.TotalNum = totalNum;
                        if (condition.ContainsKey("IntParams"))
                        {
                            foreach (JsonData intParam in condition["IntParams"])
                            {
                                conditionInfo.IntParams.Add(intParam.AsInt);
                            }
                        }

                        if (condition.ContainsKey("StrParams"))
                        {
                            foreach (JsonData strParam in condition["StrParams"])
                            {
                                conditionInfo.StrParams.Add(strParam.AsString);
                            }
                        }

                        string[] checkerType = condition["IConditionCurrentNum"].ToString().Split(ClassSplit);
                        // Any descriptor that does not split into exactly three parts leaves
                        // NumChecker null, so this condition's CurrentNum is 0 until the task
                        // reaches FINISH or later.
                        if (checkerType.Length == 3)
                        {
                            ConditionCurrentNumBase numChecker = ReflectionHelper.CreateInstance<ConditionCurrentNumBase>(checkerType[0], checkerType[1], checkerType[2]);
                            // The back-reference lets the checker read this condition's parameters
                            // in GetNum.
                            numChecker.ConditionInfoData = conditionInfo;
                            conditionInfo.NumChecker = numChecker;
                        }

                        tempTaskBase.ConditionInfoList.Add(conditionInfo);
                    }
                }
                else if (item["CommonInfo"].ContainsKey("descCondition") && item["CommonInfo"].ContainsKey("IConditionCurrentNum") && item["CommonInfo"].ContainsKey("sum"))
                {
                    // Single-condition form: TotalNum comes from sum, TaskNodeId stays 0 and the
                    // checker is created without ConditionInfoData being set.
                    ConditionInfo conditionInfo = new ConditionInfo();
                    int totalNum = 0;
                    int.TryParse(item["CommonInfo"]["sum"].ToString(), out totalNum);
                    conditionInfo.Desc = item["CommonInfo"]["descCondition"].ToString();
                    conditionInfo.TotalNum = totalNum;
                    string[] checkerType = item["CommonInfo"]["IConditionCurrentNum"].ToString().Split(ClassSplit);
                    if (checkerType.Length == 3)
                    {
                        conditionInfo.NumChecker = ReflectionHelper.CreateInstance<ConditionCurrentNumBase>(checkerType[0], checkerType[1], checkerType[2]);
                    }

                    tempTaskBase.ConditionInfoList.Add(conditionInfo);
                }

                // Optional client flags and parameters; a task without ExtraInfo keeps whatever
                // ExtraInfo TaskBase starts with.
                if (item["CommonInfo"].ContainsKey("ExtraInfo"))
                {
                    ExtraInfo extraInfo = new ExtraInfo();
                    JsonData extraInfoData = item["CommonInfo"]["ExtraInfo"];
                    if (extraInfoData.ContainsKey("ShieldedByClient"))
                    {
                        extraInfo.ShieldedByClient = extraInfoData["ShieldedByClient"].AsBool;
                    }

                    if (extraInfoData.ContainsKey("IntParams"))
                    {
                        foreach (JsonData intParam in extraInfoData["IntParams"])
                        {
                            extraInfo.IntParams.Add(intParam.AsInt);
                        }
                    }

                    if (extraInfoData.ContainsKey("StrParams"))
                    {
                        foreach (JsonData strParam in extraInfoData["StrParams"])
                        {
                            extraInfo.StrParams.Add(strParam.AsString);
                        }
                    }

                    tempTaskBase.ExtraInfo = extraInfo;
                }

                // Each reward entry gives a RewardId and Count; a non-numeric value leaves that
                // field 0.
                if (item["CommonInfo"].ContainsKey("Rewards"))
                {
                    foreach (JsonData reward in item["CommonInfo"]["Rewards"])
                    {
                        RewardInfo rewardInfo = new RewardInfo();
                        int rewardId = 0;
                        int.TryParse(reward["RewardId"].ToString(), out rewardId);
                        int count = 0;
                        int.TryParse(reward["Count"].ToString(), out count);
                        rewardInfo.RewardId = rewardId;
                        rewardInfo.Count = count;
                        tempTaskBase.RewardInfoList.Add(rewardInfo);
                    }
                }

                // Each stage process is created from its three-part type descriptor, then
                // initialised with that stage's params node and the owning task.
                string[] processType = item["UnlockProcess"]["type"].ToString().Split(ClassSplit);
                tempTaskBase.UnlockProcess = ReflectionHelper.CreateInstance<ProcessBase>(processType[0], processType[1], processType[2]);
                processType = item["StartProcess"]["type"].ToString().Split(ClassSplit);
                tempTaskBase.StartProcess = ReflectionHelper.CreateInstance<ProcessBase>(processType[0], processType[1], processType[2]);
                processType = item["FinishProcess"]["type"].ToString().Split(ClassSplit);
                tempTaskBase.FinishProcess = ReflectionHelper.CreateInstance<ProcessBase>(processType[0], processType[1], processType[2]);
                processType = item["ReceiveRewardProcess"]["type"].ToString().Split(ClassSplit);
                tempTaskBase.ReceiveRewardProcess = ReflectionHelper.CreateInstance<ProcessBase>(processType[0], processType[1], processType[2]);
                // The task is added to allTask before its processes get Init.
                FullTaskInfo.allTask.Add(tempTaskBase);
                tempTaskBase.UnlockProcess.Init(item["UnlockProcess"]["params"], tempTaskBase);
                tempTaskBase.StartProcess.Init(item["StartProcess"]["params"], tempTaskBase);
                tempTaskBase.FinishProcess.Init(item["FinishProcess"]["params"], tempTaskBase);
                tempTaskBase.ReceiveRewardProcess.Init(item["ReceiveRewardProcess"]["params"], tempTaskBase);
            }

            // netClientKey selects which cached client both services use; the default value is
            // used unless the caller passes another key.
            INDGameClient iNDGameClient = GameClientCacheMgr.GetInstance().GetCacheClient(netClientKey);
            roleTaskHandlerService = new RoleTaskHandlerService(iNDGameClient);
            pushService = new PushService(iNDGameClient);
            // Subscribes after the model is fully built, so pushes never arrive for a half-parsed
            // task list.
            pushService.Subscribe_update_task_data_Push(OnTaskDataUpdate, string.Format(new update_task_dataPush().route, role_id));
            pushService.Subscribe_update_task_progress_data_Push(OnTaskProgressDataUpdate, string.Format(new update_task_process_dataPush().route, tenantId, role_id));
            // Set last; if any earlier step throws, the facade stays uninitialised.
            m_InitOK = true;
        }

        #endregion

        #region serve接口定义
        /// <summary>
        /// Asks the server for the ids linking template lists to server entries, stores them on
        /// each list's first task, then runs pAction. StartTaskByListId relies on the
        /// ServeTaskListId set here or by a load or push.
        /// </summary>
        public void GetRelatedId(Action pAction = null)
        {
            if (m_InitOK)
            {
                LoadTaskEditorRequest loadTaskEditorRequest = new LoadTaskEditorRequest();
                loadTaskEditorRequest.app_id = appId;
                roleTaskHandlerService.SendRequestLoadTaskEditor(loadTaskEditorRequest, delegate (LoadTaskEditorResponse pTask)
                {
                    TaskCheckHelper allTaskHelper = new TaskCheckHelper(FullTaskInfo.allTask);
                    foreach (string gameTaskId in pTask.arr_gametask_id)
                    {
                        // Each entry must have at least three '_'-separated parts. For "7_3_12",
                        // list id 3 finds the first task of template list 3, which then gets
                        // ServeTaskListId 7 and ServeTaskId 12.
                        string[] ids = gameTaskId.Split('_');
                        int listId = 0;
                        int.TryParse(ids[1], out listId);
                        TaskBase taskBase = allTaskHelper.GetFirstTaskByLinkId(listId);
                        if (taskBase != null)
                        {
                            int serveTaskListId = 0;
                            int.TryParse(ids[0], out serveTaskListId);
                            int serveTaskId = 0;
                            int.TryParse(ids[2], out serveTaskId);
                            taskBase.ServeTaskListId = serveTaskListId;
                            taskBase.ServeTaskId = serveTaskId;
                        }
                    }

                    if (pAction != null)
                    {
                        pAction();
                    }
                });
            }
        }

        /// <summary>
        /// Loads the role's current task data without broadcasting events; it uses the same
        /// two-pass logic as OnTaskDataUpdate, so a state load does not look like fresh starts or
        /// finishes. Entries with no matching task are cached, and pAction receives the raw
        /// response.
        /// </summary>
        public void LoadTasks(Action<LoadTaskResponse> pAction = null)
        {
            if (m_InitOK)
            {
                LoadTaskRequest loadTaskRequest = new LoadTaskRequest();
                loadTaskRequest.role_id = role_id;
                loadTaskRequest.app_id = appId;
                roleTaskHandlerService.SendRequestLoadTask(loadTaskRequest, delegate (LoadTaskResponse pTask)
                {
                    if (pTask.arr_task_id != null)
                    {
                        TaskCheckHelper allTaskHelper = new TaskCheckHelper(FullTaskInfo.allTask);
                        TaskCheckHelper dealWithTaskHelper = new TaskCheckHelper(FullTaskInfo.dealWithTaskList);
                        foreach (string taskListId in pTask.arr_task_id)
                        {
                            int listId = 0;
                            int.TryParse(taskListId, out listId);
                            TaskBase taskBase = allTaskHelper.GetFirstTaskByLinkId(listId);
                            if (taskBase != null)
                            {
                                taskBase.ServeTaskListId = listId;
                                taskBase.CurrentState = TASKSTATE.UNLOCK;
                                if (dealWithTaskHelper.CheckByNodeId(taskBase.TaskTempleteNodeId) == null)
                                {
                                    FullTaskInfo.dealWithTaskList.Add(taskBase);
                                }

                                // Unlike the push path, this passes the template list id to the
                                // callback, and sendBroadcast is false.
                                TaskDataInnerUpdate(taskBase.TaskTempleteNodeId, taskBase.CurrentState, taskBase.TaskTempleteListId, sendBroadcast: false);
                            }
                            else
                            {
                                // List ids with no matching first task are kept as strings; a
                                // repeated id just overwrites its entry.
                                FullTaskInfo.cacheUnlockTask[taskListId] = taskListId;
                            }
                        }
                    }

                    if (pTask.arr_task_inst != null)
                    {
                        TaskCheckHelper allTaskHelper = new TaskCheckHelper(FullTaskInfo.allTask);
                        TaskCheckHelper dealWithTaskHelper = new TaskCheckHelper(FullTaskInfo.dealWithTaskList);
                        foreach (TaskInst taskInst in pTask.arr_task_inst)
                        {
                            TaskBase taskBase = allTaskHelper.CheckByNodeId(taskInst.task_node_id);
                            if (taskBase != null)
                            {
                                SetTaskDynamicInfo(taskBase, taskInst.task_node_status, taskInst.id);
                                if (dealWithTaskHelper.CheckByNodeId(taskInst.task_node_id) == null)
                                {
                                    FullTaskInfo.dealWithTaskList.Add(taskBase);
                                }

                                TaskDataInnerUpdate(taskBase.TaskTempleteNodeId, taskBase.CurrentState, null, sendBroadcast: false);
                            }
                            else
                            {
                                // Instances with no matching template task are cached by node id;
                                // a later instance for the same node replaces the earlier one.
                                FullTaskInfo.cacheTaskInstPush[taskInst.task_node_id] = taskInst;
                            }
                        }
                    }

                    if (pAction != null)
                    {
                        pAction(pTask);
                    }
                });
            }
        }

        /// <summary>
        /// Starts a whole list on the server by sending the ServeTaskListId of the template list's
        /// first task. That id is 0 until GetRelatedId, LoadTasks or a push has set it. The
        /// response names the started node, which is updated, tracked and broadcast as START or
        /// whatever state the server returns.
        /// </summary>
        public void StartTaskByListId(int pListId, Action<StartTaskResponse> pStartTaskAction = null, Action<StartTaskNodeResponse> pStartTaskNodeAction = null)
        {
            if (m_InitOK)
            {
                // Returns null, so nothing is sent, when the template list id is unknown.
                TaskBase taskListFirstTask = GetTaskListFirstTask(pListId);
                if (taskListFirstTask != null)
                {
                    StartTaskRequest startTaskRequest = new StartTaskRequest();
                    startTaskRequest.role_id = role_id;
                    startTaskRequest.task_id = taskListFirstTask.ServeTaskListId;
                    roleTaskHandlerService.SendRequestStartTask(startTaskRequest, delegate (StartTaskResponse pTask)
                    {
                        // The response's node id is matched by template node id, ServeTaskId or
                        // ServeTaskInstId; an unmatched node just skips the update, and
                        // pStartTaskAction still runs.
                        TaskBase taskBase = SetTaskDynamicInfo(pTask.task_node_id.ToString(), pTask.task_node_status, pTask.id);
                        if (taskBase != null)
                        {
                            taskBase.ServeTaskInstId = pTask.id;
                            if (!FullTaskInfo.dealWithTaskList.Contains(taskBase))
                            {
                                FullTaskInfo.dealWithTaskList.Add(taskBase);
                            }

                            TaskDataInnerUpdate(taskBase.TaskTempleteNodeId, taskBase.CurrentState, null);
                        }

                        if (pStartTaskAction != null)
                        {
                            pStartTaskAction(pTask);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Starts a single node using the ServeTaskInstId the task already holds, so the task needs
        /// an instance from a load, push or earlier start. pNodeId can be any of the three ids
        /// GetTaskBase matches.
        /// </summary>
        public void StartTask(int pNodeId, Action<StartTaskResponse> pStartTaskAction = null, Action<StartTaskNodeResponse> pStartTaskNodeAction = null)
        {
            if (m_InitOK)
            {
                TaskBase taskBase = GetTaskBase(pNodeId);
                if (taskBase != null)
                {
                    StartTaskNodeRequest startTaskNodeRequest = new StartTaskNodeRequest();
                    startTaskNodeRequest.role_id = role_id;
                    // A task that never received an instance sends task_inst_id 0.
                    startTaskNodeRequest.task_inst_id = taskBase.ServeTaskInstId;
                    roleTaskHandlerService.SendRequestStartTaskNode(startTaskNodeRequest, delegate (StartTaskNodeResponse pTask)
                    {
                        TaskBase updatedTask = SetTaskDynamicInfo(pTask.task_node_id.ToString(), pTask.task_node_status, pTask.id);
                        if (updatedTask != null)
                        {
                            updatedTask.ServeTaskInstId = pTask.id;
                            if (!FullTaskInfo.dealWithTaskList.Contains(updatedTask))
                            {
                                FullTaskInfo.dealWithTaskList.Add(updatedTask);
                            }

                            TaskDataInnerUpdate(updatedTask.TaskTempleteNodeId, updatedTask.CurrentState, null);
                        }

                        if (pStartTaskNodeAction != null)
                        {
                            pStartTaskNodeAction(pTask);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Resolves a list id to a task, then gives it up through GiveUpTask. GetTaskBase accepts
        /// any of three ids, so the first positive one is used: template node id, then ServeTaskId,
        /// then ServeTaskInstId. If all three are 0 or less, nothing is sent. Example: node id 0,
        /// ServeTaskId 0, ServeTaskInstId 40 gives pNodeId 40.
        /// </summary>
        public void GiveUpTaskByListId(int pListId, Action<GiveupTaskResponse> pAction = null)
        {
            if (m_InitOK)
            {
                TaskBase taskBaseByListId = GetTaskBaseByListId(pListId);
                if (taskBaseByListId != null)
                {
                    int pNodeId = 0;
                    if (taskBaseByListId.TaskTempleteNodeId > 0)
                    {
                        pNodeId = taskBaseByListId.TaskTempleteNodeId;
                    }
                    else if (taskBaseByListId.ServeTaskId > 0)
                    {
                        pNodeId = taskBaseByListId.ServeTaskId;
                    }
                    else
                    {
                        if (taskBaseByListId.ServeTaskInstId <= 0)
                        {
                            return;
                        }

                        pNodeId = taskBaseByListId.ServeTaskInstId;
                    }

                    GiveUpTask(pNodeId, pAction);
                }
            }
        }

        /// <summary>
        /// Sends the task's current instance id to give it up; the response's module_node_id picks
        /// the task to update.
        /// </summary>
        public void GiveUpTask(int pNodeId, Action<GiveupTaskResponse> pAction = null)
        {
            if (m_InitOK)
            {
                TaskBase taskBase = GetTaskBase(pNodeId);
                if (taskBase != null)
                {
                    GiveupTaskRequest giveupTaskRequest = new GiveupTaskRequest();
                    giveupTaskRequest.role_id = role_id;
                    giveupTaskRequest.task_inst_id = taskBase.ServeTaskInstId;
                    roleTaskHandlerService.SendRequestGiveupTask(giveupTaskRequest, delegate (GiveupTaskResponse pTask)
                    {
                        // The given-up task is not added to dealWithTaskList here, so
                        // RefreshConditonInfo touches it only if it was already tracked.
                        TaskBase updatedTask = SetTaskDynamicInfo(pTask.module_node_id.ToString(), pTask.task_node_status, pTask.id);
                        if (updatedTask != null)
                        {
                            TaskDataInnerUpdate(updatedTask.TaskTempleteNodeId, updatedTask.CurrentState, null);
                        }

                        if (pAction != null)
                        {
                            pAction(pTask);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Same id fallback as GiveUpTaskByListId (node id, then ServeTaskId, then
        /// ServeTaskInstId), then hands off to FinishTask.
        /// </summary>
        public void FinishTaskByListId(int pListId, Action<ProcessTaskResponse> pAction = null)
        {
            if (m_InitOK)
            {
                TaskBase taskBaseByListId = GetTaskBaseByListId(pListId);
                if (taskBaseByListId != null)
                {
                    int pNodeId = 0;
                    if (taskBaseByListId.TaskTempleteNodeId > 0)
                    {
                        pNodeId = taskBaseByListId.TaskTempleteNodeId;
                    }
                    else if (taskBaseByListId.ServeTaskId > 0)
                    {
                        pNodeId = taskBaseByListId.ServeTaskId;
                    }
                    else
                    {
                        if (taskBaseByListId.ServeTaskInstId <= 0)
                        {
                            return;
                        }

                        pNodeId = taskBaseByListId.ServeTaskInstId;
                    }

                    FinishTask(pNodeId, pAction);
                }
            }
        }

        /// <summary>
        /// Sends the task's instance id to the server's process request. Whatever status comes back
        /// is applied to the reported node, normally moving it towards FINISH, which triggers the
        /// matching broadcast.
        /// </summary>
        public void FinishTask(int pNodeId, Action<ProcessTaskResponse> pAction = null)
        {
            if (m_InitOK)
            {
                TaskBase taskBase = GetTaskBase(pNodeId);
                if (taskBase != null)
                {
                    ProcessTaskRequest processTaskRequest = new ProcessTaskRequest();
                    processTaskRequest.role_id = role_id;
                    processTaskRequest.task_inst_id = taskBase.ServeTaskInstId;
                    roleTaskHandlerService.SendRequestProcessTask(processTaskRequest, delegate (ProcessTaskResponse pTask)
                    {
                        TaskBase updatedTask = SetTaskDynamicInfo(pTask.task_node_id.ToString(), pTask.task_node_status, pTask.id);
                        if (updatedTask != null)
                        {
                            TaskDataInnerUpdate(updatedTask.TaskTempleteNodeId, updatedTask.CurrentState, null);
                        }

                        if (pAction != null)
                        {
                            pAction(pTask);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Same id fallback as the other list-id wrappers, then hands off to ReceiveReward.
        /// </summary>
        public void ReceiveRewardByListId(int pListId, Action<FinishTaskResponse> pAction = null)
        {
            if (m_InitOK)
            {
                TaskBase taskBaseByListId = GetTaskBaseByListId(pListId);
                if (taskBaseByListId != null)
                {
                    int pNodeId = 0;
                    if (taskBaseByListId.TaskTempleteNodeId > 0)
                    {
                        pNodeId = taskBaseByListId.TaskTempleteNodeId;
                    }
                    else if (taskBaseByListId.ServeTaskId > 0)
                    {
                        pNodeId = taskBaseByListId.ServeTaskId;
                    }
                    else
                    {
                        if (taskBaseByListId.ServeTaskInstId <= 0)
                        {
                            return;
                        }

                        pNodeId = taskBaseByListId.ServeTaskInstId;
                    }

                    ReceiveReward(pNodeId, pAction);
                }
            }
        }

        /// <summary>
        /// Claims a task's reward. On finish == 1 the instance's own node becomes RECEIVEDAWARD.
        /// Otherwise before_node_id becomes RECEIVEDAWARD and the server's next node is tracked
        /// with its reported status, so the chain advances in a single call.
        /// </summary>
        public void ReceiveReward(int pNodeId, Action<FinishTaskResponse> pAction = null)
        {
            if (m_InitOK)
            {
                TaskBase taskBase = GetTaskBase(pNodeId);
                if (taskBase != null)
                {
                    // Set before sending and never reset in this method; the flag outlasts the
                    // response.
                    taskBase.WaitingReward = true;
                    FinishTaskRequest finishTaskRequest = new FinishTaskRequest();
                    finishTaskRequest.role_id = role_id;
                    finishTaskRequest.task_inst_id = taskBase.ServeTaskInstId;
                    roleTaskHandlerService.SendRequestFinishTask(finishTaskRequest, delegate (FinishTaskResponse pTask)
                    {
                        TaskBase finishedTask = null;
                        // finish == 1: the reported instance is the rewarded task itself, so it
                        // keeps its instance id.
                        if (pTask.inst.finish == 1)
                        {
                            finishedTask = SetTaskDynamicInfo(pTask.inst.task_node_id.ToString(), (int)TASKSTATE.RECEIVEDAWARD, pTask.inst.id);
                            if (finishedTask != null)
                            {
                                TaskDataInnerUpdate(finishedTask.TaskTempleteNodeId, finishedTask.CurrentState, null);
                            }
                        }
                        else
                        {
                            // The previous node gets instance id -1; GetTaskBase rejects ids of 0
                            // or less, so this task can no longer be found by instance id.
                            finishedTask = SetTaskDynamicInfo(pTask.before_node_id.ToString(), (int)TASKSTATE.RECEIVEDAWARD, -1);
                            if (finishedTask != null)
                            {
                                TaskDataInnerUpdate(finishedTask.TaskTempleteNodeId, finishedTask.CurrentState, null);
                            }

                            // The next node takes the server's status and instance id and is added
                            // to dealWithTaskList if not already there.
                            TaskBase nextTask = SetTaskDynamicInfo(pTask.inst.task_node_id.ToString(), pTask.inst.task_node_status, pTask.inst.id);
                            if (nextTask != null)
                            {
                                if (!FullTaskInfo.dealWithTaskList.Contains(nextTask))
                                {
                                    FullTaskInfo.dealWithTaskList.Add(nextTask);
                                }

                                TaskDataInnerUpdate(nextTask.TaskTempleteNodeId, nextTask.CurrentState, null);
                            }
                        }

                        if (pAction != null)
                        {
                            pAction(pTask);
                        }
                    });
                }
            }
        }
        #endregion

        /// <summary>
        /// Recomputes CurrentNum for every condition of each tracked task. FINISH and RECEIVEDAWARD
        /// tasks show full progress. Other tasks take NumChecker.GetNum(), or 0 without a checker,
        /// capped at TotalNum. Example: TotalNum 5 with GetNum 8 gives 5; GetNum 3 gives 3. Values
        /// below 0 are not raised.
        /// </summary>
        public void RefreshConditonInfo()
        {
            foreach (TaskBase item in FullTaskInfo.dealWithTaskList)
            {
                if (item.ConditionInfoList != null)
                {
                    if (item.CurrentState == TASKSTATE.FINISH || item.CurrentState == TASKSTATE.RECEIVEDAWARD)
                    {
                        foreach (ConditionInfo conditionInfo in item.ConditionInfoList)
                        {
                            conditionInfo.CurrentNum = conditionInfo.TotalNum;
                        }
                    }
                    else
                    {
                        foreach (ConditionInfo conditionInfo in item.ConditionInfoList)
                        {
                            int currentNum = 0;
                            if (conditionInfo.NumChecker != null)
                            {
                                currentNum = conditionInfo.NumChecker.GetNum();
                            }

                            if (currentNum > conditionInfo.TotalNum)
                            {
                                conditionInfo.CurrentNum = conditionInfo.TotalNum;
                            }
                            else
                            {
                                conditionInfo.CurrentNum = currentNum;
                            }
                        }
                    }
                }
            }
        }

        #region 接口
        /// <summary>
        /// True only if the template list exists and its first TaskId equals the node; the list's
        /// TaskIds must not be empty.
        /// </summary>
        public bool CheckIsTaskListFirstTask(int pTaskTempleteListId, int pTaskTempleteNodeId)
        {
            TaskListInfo taskListInfo = taskList.TaskLists.Find((TaskListInfo p) => p.TaskListId == pTaskTempleteListId);
            if (taskListInfo == null)
            {
                return false;
            }

            return taskListInfo.TaskIds[0] == pTaskTempleteNodeId;
        }

        /// <summary>
        /// Returns null for an unknown list id or when no parsed task has the list's first node id;
        /// TaskIds must not be empty.
        /// </summary>
        protected TaskBase GetTaskListFirstTask(int pTaskListId)
        {
            TaskListInfo taskListInfo = taskList.TaskLists.Find((TaskListInfo p) => p.TaskListId == pTaskListId);
            if (taskListInfo == null)
            {
                return null;
            }

            int pTaskTempleteNodeId = taskListInfo.TaskIds[0];
            return FullTaskInfo.allTask.Find((TaskBase p) => p.TaskTempleteNodeId == pTaskTempleteNodeId);
        }

        /// <summary>
        /// Overload for a task already in hand: casts the status to TASKSTATE and stores the
        /// instance id, and does nothing for null.
        /// </summary>
        protected void SetTaskDynamicInfo(TaskBase tempTaskBase, int pTaskNodeStatus, int pInstId)
        {
            if (tempTaskBase != null)
            {
                tempTaskBase.CurrentState = (TASKSTATE)pTaskNodeStatus;
                tempTaskBase.ServeTaskInstId = pInstId;
            }
        }

        /// <summary>
        /// Overload for a node id from a server response: it parses the string (a non-numeric value
        /// gives 0, which matches nothing), finds the task through GetTaskBase, updates it and
        /// returns it, or null.
        /// </summary>
        protected TaskBase SetTaskDynamicInfo(string pTaskNodeId, int pTaskNodeStatus, int pInstId)
        {
            int nodeId = 0;
            int.TryParse(pTaskNodeId, out nodeId);
            TaskBase taskBase = GetTaskBase(nodeId);
            if (taskBase != null)
            {
                taskBase.CurrentState = (TASKSTATE)pTaskNodeStatus;
                taskBase.ServeTaskInstId = pInstId;
                return taskBase;
            }

            return null;
        }

        /// <summary>
        /// True when any template list has this id.
        /// </summary>
        protected bool CheckIsTaskListId(int pTaskId)
        {
            return taskList.TaskLists.Find((TaskListInfo p) => p.TaskListId == pTaskId) != null;
        }

        /// <summary>
        /// Finds the task at index 0 of the given template list, using the list data set during
        /// Init.
        /// </summary>
        public TaskBase GetTaskBaseOfFirstList(int listId)
        {
            return FullTaskInfo.allTask.Find((TaskBase p) => p.TaskTempleteListId == listId && p.TaskTempleteListIndex == 0);
        }

        /// <summary>
        /// Resolves an id from any of three spaces: template node id, ServeTaskId or
        /// ServeTaskInstId. Ids of 0 or less return null, so unset server ids never match.
        /// </summary>
        public TaskBase GetTaskBase(int pNodeId)
        {
            if (pNodeId <= 0)
            {
                return null;
            }

            // The first task in allTask matching on any of the three fields wins.
            return FullTaskInfo.allTask.Find((TaskBase p) => p.TaskTempleteNodeId == pNodeId || p.ServeTaskId == pNodeId || p.ServeTaskInstId == pNodeId);
        }

        /// <summary>
        /// Matches a template list id or a server list id; ids of 0 or less return null, and the
        /// first task in allTask with either match wins.
        /// </summary>
        public TaskBase GetTaskBaseByListId(int pListId)
        {
            if (pListId <= 0)
            {
                return null;
            }

            return FullTaskInfo.allTask.Find((TaskBase p) => p.TaskTempleteListId == pListId || p.ServeTaskListId == pListId);
        }
        #endregion
    }
}
