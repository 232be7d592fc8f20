using GameNetClient;
using HTTPClient;
using LitJson;
using quest.roleTaskHandler;
using ServerMsg.Push;
using System;
using System.Collections;
using System.Collections.Generic;

namespace AlroNo
{
    public class TaskSystemFacade
    {
        public const char ClassSplit = '|';
        public Action<int, List<JsonData>> taskProgressDataUpdateCb;
        public Action<int, TASKSTATE, int?> taskDataUpdateCb;
        public FullTaskInfo FullTaskInfo = new FullTaskInfo();
        protected bool m_InitOK = false;
        protected TaskList taskList;

        #region serve接口

        protected RoleTaskHandlerService roleTaskHandlerService;
        protected PushService pushService;

        protected ulong role_id = 0;
        protected string tenantId = string.Empty;
        protected string appId = string.Empty;

        protected void OnTaskProgressDataUpdate(update_task_process_dataPush pushData)
        {
            if (taskProgressDataUpdateCb != null)
            {
                taskProgressDataUpdateCb(pushData.dataType, pushData.data);
            }
        }

        protected void OnTaskDataUpdate(update_task_dataPush pUpdate_task_dataPush)
        {
            if (pUpdate_task_dataPush.data.arr_task_id != null)
            {
                TaskCheckHelper taskCheckHelper = new TaskCheckHelper(FullTaskInfo.allTask);
                TaskCheckHelper taskCheckHelper2 = new TaskCheckHelper(FullTaskInfo.dealWithTaskList);
                foreach (string text in pUpdate_task_dataPush.data.arr_task_id)
                {
                    int num = 0;
                    int.TryParse(text, out num);
                    TaskBase taskBase = taskCheckHelper.GetFirstTaskByLinkId(num);
                    if (taskBase != null)
                    {
                        taskBase.ServeTaskListId = num;
                        taskBase.CurrentState = TASKSTATE.UNLOCK;
                        if (taskCheckHelper2.CheckByNodeId(taskBase.TaskTempleteNodeId) == null)
                        {
                            FullTaskInfo.dealWithTaskList.Add(taskBase);
                        }

                        TaskDataInnerUpdate(taskBase.TaskTempleteNodeId, taskBase.CurrentState, num);
                    }
                }
            }

            if (pUpdate_task_dataPush.data.arr_task_inst != null)
            {
                TaskCheckHelper taskCheckHelper3 = new TaskCheckHelper(FullTaskInfo.allTask);
                TaskCheckHelper taskCheckHelper4 = new TaskCheckHelper(FullTaskInfo.dealWithTaskList);
                foreach (TaskInstPush taskInstPush in pUpdate_task_dataPush.data.arr_task_inst)
                {
                    TaskBase taskBase2 = taskCheckHelper3.CheckByNodeId(taskInstPush.taskNodeId);
                    if (taskBase2 != null)
                    {
                        SetTaskDynamicInfo(taskBase2, taskInstPush.taskNodeStatus, taskInstPush.id);
                        if (taskCheckHelper4.CheckByNodeId(taskBase2.TaskTempleteNodeId) == null)
                        {
                            FullTaskInfo.dealWithTaskList.Add(taskBase2);
                        }

                        TaskDataInnerUpdate(taskBase2.TaskTempleteNodeId, taskBase2.CurrentState, null, taskBase2.CurrentState != TASKSTATE.RECEIVEDAWARD);
                    }
                }
            }
        }

        private void TaskDataInnerUpdate(int pTaskTempleteNodeId, TASKSTATE pType, int? pTaskList, bool sendBroadcast = true)
        {
            RefreshConditonInfo();
            TaskBase taskBase = FullTaskInfo.allTask.Find((TaskBase p) => p.TaskTempleteNodeId == pTaskTempleteNodeId);
            taskBase.ChangeToProcess(pType);
            if (sendBroadcast)
            {
                switch (pType)
                {
                    case TASKSTATE.LOCK:
                    case TASKSTATE.UNLOCK:
                        break;
                    case TASKSTATE.START:
                        MessageHelper.BroadcastMsg("TASKEVENT_START", taskBase.TaskTempleteNodeId);
                        break;
                    case TASKSTATE.FINISH:
                        MessageHelper.BroadcastMsg("TASKEVENT_FINISH", taskBase.TaskTempleteNodeId);
                        break;
                    case TASKSTATE.RECEIVEDAWARD:
                        MessageHelper.BroadcastMsg("TASKEVENT_RECEIVEREWARD", taskBase.TaskTempleteNodeId);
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

        public void Quit()
        {
            if (taskDataUpdateCb != null)
            {
                Delegate[] invocationList = taskDataUpdateCb.GetInvocationList();
                foreach (Delegate @delegate in invocationList)
                {
                    taskDataUpdateCb = (Action<int, TASKSTATE, int?>)Delegate.Remove(taskDataUpdateCb, @delegate);
                }
                taskDataUpdateCb = null;
            }

            if (taskProgressDataUpdateCb != null)
            {
                Delegate[] invocationList2 = taskProgressDataUpdateCb.GetInvocationList();
                foreach (Delegate delegate2 in invocationList2)
                {
                    taskProgressDataUpdateCb = (Action<int, List<JsonData>>)Delegate.Remove(taskProgressDataUpdateCb, delegate2);
                }
                taskProgressDataUpdateCb = null;
            }

            taskList = null;
            roleTaskHandlerService = null;
            if (pushService != null)
            {
                update_task_dataPush update_task_dataPush = new update_task_dataPush();
                pushService.UnSubscribe_update_task_dataPush(OnTaskDataUpdate, string.Format(update_task_dataPush.route, role_id));
                update_task_process_dataPush update_task_process_dataPush = new update_task_process_dataPush();
                pushService.UnSubscribe_update_task_progress_dataPush(OnTaskProgressDataUpdate, string.Format(update_task_process_dataPush.route, tenantId, role_id));
            }
            pushService = null;
            role_id = 0uL;
            tenantId = string.Empty;
            appId = string.Empty;
            FullTaskInfo.Clear();
            m_InitOK = false;
        }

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
            if (string.IsNullOrEmpty(pAppId))
            {
                appId = taskList.appId;
            }
            else
            {
                appId = pAppId;
            }

            JsonData pTaskInfoData2 = JsonMapper.ToObject(pTaskInfoData);
            foreach (JsonData item in (IEnumerable)pTaskInfoData2)
            {
                TaskBase tempTaskBase = new TaskBase();
                int num = 0;
                int.TryParse(item["Id"].ToString(), out num);
                tempTaskBase.TaskTempleteNodeId = num;
                foreach (TaskListInfo taskListInfo in taskList.TaskLists)
                {
                    int num2 = taskListInfo.TaskIds.FindIndex((int data) => data == tempTaskBase.TaskTempleteNodeId);
                    if (num2 >= 0)
                    {
                        tempTaskBase.TaskTempleteListIndex = num2;
                        tempTaskBase.TaskTempleteListId = taskListInfo.TaskListId;
                    }
                }

                tempTaskBase.CurrentState = TASKSTATE.LOCK;
                tempTaskBase.title = item["CommonInfo"]["title"].ToString();
                tempTaskBase.desc = item["CommonInfo"]["desc"].ToString();
                tempTaskBase.type = item["CommonInfo"]["Type"].ToString();
                if (item["CommonInfo"].ContainsKey("Conditions"))
                {
                    foreach (JsonData item2 in (IEnumerable)item["CommonInfo"]["Conditions"])
                    {
                        ConditionInfo conditionInfo = new ConditionInfo();
                        int num3 = 0;
                        int.TryParse(item2["TotalNum"].ToString(), out num3);
                        conditionInfo.Desc = item2["Desc"].ToString();
                        conditionInfo.TaskNodeId = num;
                        conditionInfo.TotalNum = num3;
                        if (item2.ContainsKey("IntParams"))
                        {
                            foreach (JsonData item3 in (IEnumerable)item2["IntParams"])
                            {
                                conditionInfo.IntParams.Add(item3.AsInt);
                            }
                        }

                        if (item2.ContainsKey("StrParams"))
                        {
                            foreach (JsonData item4 in (IEnumerable)item2["StrParams"])
                            {
                                conditionInfo.StrParams.Add(item4.AsString);
                            }
                        }

                        string[] array = item2["IConditionCurrentNum"].ToString().Split('|');
                        if (array.Length == 3)
                        {
                            ConditionCurrentNumBase conditionCurrentNumBase = ReflectionHelper.CreateInstance<ConditionCurrentNumBase>(array[0], array[1], array[2]);
                            conditionCurrentNumBase.ConditionInfoData = conditionInfo;
                            conditionInfo.NumChecker = conditionCurrentNumBase;
                        }

                        tempTaskBase.ConditionInfoList.Add(conditionInfo);
                    }
                }
                else if (item["CommonInfo"].ContainsKey("descCondition") && item["CommonInfo"].ContainsKey("IConditionCurrentNum") && item["CommonInfo"].ContainsKey("sum"))
                {
                    ConditionInfo conditionInfo2 = new ConditionInfo();
                    int num4 = 0;
                    int.TryParse(item["CommonInfo"]["sum"].ToString(), out num4);
                    conditionInfo2.Desc = item["CommonInfo"]["descCondition"].ToString();
                    conditionInfo2.TotalNum = num4;
                    string[] array2 = item["CommonInfo"]["IConditionCurrentNum"].ToString().Split('|');
                    if (array2.Length == 3)
                    {
                        conditionInfo2.NumChecker = ReflectionHelper.CreateInstance<ConditionCurrentNumBase>(array2[0], array2[1], array2[2]);
                    }

                    tempTaskBase.ConditionInfoList.Add(conditionInfo2);
                }

                if (item["CommonInfo"].ContainsKey("ExtraInfo"))
                {
                    ExtraInfo extraInfo = new ExtraInfo();
                    JsonData jsonData = item["CommonInfo"]["ExtraInfo"];
                    if (jsonData.ContainsKey("ShieldedByClient"))
                    {
                        extraInfo.ShieldedByClient = jsonData["ShieldedByClient"].AsBool;
                    }

                    if (jsonData.ContainsKey("IntParams"))
                    {
                        foreach (JsonData item5 in (IEnumerable)jsonData["IntParams"])
                        {
                            extraInfo.IntParams.Add(item5.AsInt);
                        }
                    }

                    if (jsonData.ContainsKey("StrParams"))
                    {
                        foreach (JsonData item6 in (IEnumerable)jsonData["StrParams"])
                        {
                            extraInfo.StrParams.Add(item6.AsString);
                        }
                    }

                    tempTaskBase.ExtraInfo = extraInfo;
                }

                if (item["CommonInfo"].ContainsKey("Rewards"))
                {
                    foreach (JsonData item7 in (IEnumerable)item["CommonInfo"]["Rewards"])
                    {
                        RewardInfo rewardInfo = new RewardInfo();
                        int num5 = 0;
                        int.TryParse(item7["RewardId"].ToString(), out num5);
                        int num6 = 0;
                        int.TryParse(item7["Count"].ToString(), out num6);
                        rewardInfo.RewardId = num5;
                        rewardInfo.Count = num6;
                        tempTaskBase.RewardInfoList.Add(rewardInfo);
                    }
                }

                string[] array3 = item["UnlockProcess"]["type"].ToString().Split('|');
                tempTaskBase.UnlockProcess = ReflectionHelper.CreateInstance<ProcessBase>(array3[0], array3[1], array3[2]);
                array3 = item["StartProcess"]["type"].ToString().Split('|');
                tempTaskBase.StartProcess = ReflectionHelper.CreateInstance<ProcessBase>(array3[0], array3[1], array3[2]);
                array3 = item["FinishProcess"]["type"].ToString().Split('|');
                tempTaskBase.FinishProcess = ReflectionHelper.CreateInstance<ProcessBase>(array3[0], array3[1], array3[2]);
                array3 = item["ReceiveRewardProcess"]["type"].ToString().Split('|');
                tempTaskBase.ReceiveRewardProcess = ReflectionHelper.CreateInstance<ProcessBase>(array3[0], array3[1], array3[2]);
                FullTaskInfo.allTask.Add(tempTaskBase);
                tempTaskBase.UnlockProcess.Init(item["UnlockProcess"]["params"], tempTaskBase);
                tempTaskBase.StartProcess.Init(item["StartProcess"]["params"], tempTaskBase);
                tempTaskBase.FinishProcess.Init(item["FinishProcess"]["params"], tempTaskBase);
                tempTaskBase.ReceiveRewardProcess.Init(item["ReceiveRewardProcess"]["params"], tempTaskBase);
            }

            INDGameClient iNDGameClient = GameClientCacheMgr.GetInstance().GetCacheClient(netClientKey);
            roleTaskHandlerService = new RoleTaskHandlerService(iNDGameClient);
            pushService = new PushService(iNDGameClient);
            update_task_dataPush update_task_dataPush = new update_task_dataPush();
            pushService.Subscribe_update_task_data_Push(OnTaskDataUpdate, string.Format(update_task_dataPush.route, role_id));
            update_task_process_dataPush update_task_process_dataPush = new update_task_process_dataPush();
            pushService.Subscribe_update_task_progress_data_Push(OnTaskProgressDataUpdate, string.Format(update_task_process_dataPush.route, tenantId, role_id));
            m_InitOK = true;
        }

        #endregion

        #region serve接口定义
        public void GetRelatedId(Action pAction = null)
        {
            if (m_InitOK)
            {
                LoadTaskEditorRequest loadTaskEditorRequest = new LoadTaskEditorRequest();
                loadTaskEditorRequest.app_id = appId.ToString();
                roleTaskHandlerService.SendRequestLoadTaskEditor(loadTaskEditorRequest, delegate (LoadTaskEditorResponse pTask)
                {
                    TaskCheckHelper taskCheckHelper = new TaskCheckHelper(FullTaskInfo.allTask);
                    foreach (string item in pTask.arr_gametask_id)
                    {
                        string[] array = item.Split('_');
                        int num = 0;
                        int.TryParse(array[1], out num);
                        TaskBase taskBase = taskCheckHelper.GetFirstTaskByLinkId(num);
                        if (taskBase != null)
                        {
                            int num2 = 0;
                            int.TryParse(array[0], out num2);
                            int num3 = 0;
                            int.TryParse(array[2], out num3);
                            taskBase.ServeTaskListId = num2;
                            taskBase.ServeTaskId = num3;
                        }
                    }

                    if (pAction != null)
                    {
                        pAction();
                    }
                });
            }
        }

        public void LoadTasks(Action<LoadTaskResponse> pAction = null)
        {
            if (m_InitOK)
            {
                LoadTaskRequest loadTaskRequest = new LoadTaskRequest();
                loadTaskRequest.role_id = role_id;
                loadTaskRequest.app_id = appId.ToString();
                roleTaskHandlerService.SendRequestLoadTask(loadTaskRequest, delegate (LoadTaskResponse pTask)
                {
                    if (pTask.arr_task_id != null)
                    {
                        TaskCheckHelper taskCheckHelper = new TaskCheckHelper(FullTaskInfo.allTask);
                        TaskCheckHelper taskCheckHelper2 = new TaskCheckHelper(FullTaskInfo.dealWithTaskList);
                        foreach (string pTaskId in pTask.arr_task_id)
                        {
                            int num = 0;
                            int.TryParse(pTaskId, out num);
                            TaskBase taskBase = taskCheckHelper.GetFirstTaskByLinkId(num);
                            if (taskBase != null)
                            {
                                taskBase.ServeTaskListId = num;
                                taskBase.CurrentState = TASKSTATE.UNLOCK;
                                if (taskCheckHelper2.CheckByNodeId(taskBase.TaskTempleteNodeId) == null)
                                {
                                    FullTaskInfo.dealWithTaskList.Add(taskBase);
                                }

                                TaskDataInnerUpdate(taskBase.TaskTempleteNodeId, taskBase.CurrentState, taskBase.TaskTempleteListId, sendBroadcast: false);
                            }
                            else
                            {
                                FullTaskInfo.cacheUnlockTask[pTaskId] = pTaskId;
                            }
                        }
                    }

                    if (pTask.arr_task_inst != null)
                    {
                        TaskCheckHelper taskCheckHelper3 = new TaskCheckHelper(FullTaskInfo.allTask);
                        TaskCheckHelper taskCheckHelper4 = new TaskCheckHelper(FullTaskInfo.dealWithTaskList);
                        foreach (TaskInst pTask2 in pTask.arr_task_inst)
                        {
                            TaskBase taskBase2 = taskCheckHelper3.CheckByNodeId(pTask2.task_node_id);
                            if (taskBase2 != null)
                            {
                                SetTaskDynamicInfo(taskBase2, pTask2.task_node_status, pTask2.id);
                                if (taskCheckHelper4.CheckByNodeId(pTask2.task_node_id) == null)
                                {
                                    FullTaskInfo.dealWithTaskList.Add(taskBase2);
                                }

                                TaskDataInnerUpdate(taskBase2.TaskTempleteNodeId, taskBase2.CurrentState, null, sendBroadcast: false);
                            }
                            else
                            {
                                FullTaskInfo.cacheTaskInstPush[pTask2.task_node_id] = pTask2;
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

        public void StartTaskByListId(int pListId, Action<StartTaskResponse> pStartTaskAction = null, Action<StartTaskNodeResponse> pStartTaskNodeAction = null)
        {
            if (m_InitOK)
            {
                TaskBase taskListFirstTask = GetTaskListFirstTask(pListId);
                if (taskListFirstTask != null)
                {
                    StartTaskRequest startTaskRequest = new StartTaskRequest();
                    startTaskRequest.role_id = role_id;
                    startTaskRequest.task_id = taskListFirstTask.ServeTaskListId;
                    roleTaskHandlerService.SendRequestStartTask(startTaskRequest, delegate (StartTaskResponse pTask)
                    {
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

        public void StartTask(int pNodeId, Action<StartTaskResponse> pStartTaskAction = null, Action<StartTaskNodeResponse> pStartTaskNodeAction = null)
        {
            if (m_InitOK)
            {
                TaskBase taskBase = GetTaskBase(pNodeId);
                if (taskBase != null)
                {
                    StartTaskNodeRequest startTaskNodeRequest = new StartTaskNodeRequest();
                    startTaskNodeRequest.role_id = role_id;
                    startTaskNodeRequest.task_inst_id = taskBase.ServeTaskInstId;
                    roleTaskHandlerService.SendRequestStartTaskNode(startTaskNodeRequest, delegate (StartTaskNodeResponse pTask)
                    {
                        TaskBase taskBase2 = SetTaskDynamicInfo(pTask.task_node_id.ToString(), pTask.task_node_status, pTask.id);
                        if (taskBase2 != null)
                        {
                            taskBase2.ServeTaskInstId = pTask.id;
                            if (!FullTaskInfo.dealWithTaskList.Contains(taskBase2))
                            {
                                FullTaskInfo.dealWithTaskList.Add(taskBase2);
                            }

                            TaskDataInnerUpdate(taskBase2.TaskTempleteNodeId, taskBase2.CurrentState, null);
                        }

                        if (pStartTaskNodeAction != null)
                        {
                            pStartTaskNodeAction(pTask);
                        }
                    });
                }
            }
        }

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
                        TaskBase taskBase2 = SetTaskDynamicInfo(pTask.module_node_id.ToString(), pTask.task_node_status, pTask.id);
                        if (taskBase2 != null)
                        {
                            TaskDataInnerUpdate(taskBase2.TaskTempleteNodeId, taskBase2.CurrentState, null);
                        }

                        if (pAction != null)
                        {
                            pAction(pTask);
                        }
                    });
                }
            }
        }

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
                        TaskBase taskBase2 = SetTaskDynamicInfo(pTask.task_node_id.ToString(), pTask.task_node_status, pTask.id);
                        if (taskBase2 != null)
                        {
                            TaskDataInnerUpdate(taskBase2.TaskTempleteNodeId, taskBase2.CurrentState, null);
                        }

                        if (pAction != null)
                        {
                            pAction(pTask);
                        }
                    });
                }
            }
        }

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

        public void ReceiveReward(int pNodeId, Action<FinishTaskResponse> pAction = null)
        {
            if (m_InitOK)
            {
                TaskBase taskBase = GetTaskBase(pNodeId);
                if (taskBase != null)
                {
                    taskBase.WaitingReward = true;
                    FinishTaskRequest finishTaskRequest = new FinishTaskRequest();
                    finishTaskRequest.role_id = role_id;
                    finishTaskRequest.task_inst_id = taskBase.ServeTaskInstId;
                    roleTaskHandlerService.SendRequestFinishTask(finishTaskRequest, delegate (FinishTaskResponse pTask)
                    {
                        TaskBase taskBase2 = null;
                        if (pTask.inst.finish == 1)
                        {
                            taskBase2 = SetTaskDynamicInfo(pTask.inst.task_node_id.ToString(), 3, pTask.inst.id);
                            if (taskBase2 != null)
                            {
                                TaskDataInnerUpdate(taskBase2.TaskTempleteNodeId, taskBase2.CurrentState, null);
                            }
                        }
                        else
                        {
                            taskBase2 = SetTaskDynamicInfo(pTask.before_node_id.ToString(), 3, -1);
                            if (taskBase2 != null)
                            {
                                TaskDataInnerUpdate(taskBase2.TaskTempleteNodeId, taskBase2.CurrentState, null);
                            }

                            TaskBase taskBase3 = SetTaskDynamicInfo(pTask.inst.task_node_id.ToString(), pTask.inst.task_node_status, pTask.inst.id);
                            if (taskBase3 != null)
                            {
                                if (!FullTaskInfo.dealWithTaskList.Contains(taskBase3))
                                {
                                    FullTaskInfo.dealWithTaskList.Add(taskBase3);
                                }

                                TaskDataInnerUpdate(taskBase3.TaskTempleteNodeId, taskBase3.CurrentState, null);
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
                        foreach (ConditionInfo conditionInfo2 in item.ConditionInfoList)
                        {
                            int num = 0;
                            if (conditionInfo2.NumChecker != null)
                            {
                                num = conditionInfo2.NumChecker.GetNum();
                            }

                            if (num > conditionInfo2.TotalNum)
                            {
                                conditionInfo2.CurrentNum = conditionInfo2.TotalNum;
                            }
                            else
                            {
                                conditionInfo2.CurrentNum = num;
                            }
                        }
                    }
                }
            }
        }

        #region 接口
        public bool CheckIsTaskListFirstTask(int pTaskTempleteListId, int pTaskTempleteNodeId)
        {
            TaskListInfo taskListInfo = taskList.TaskLists.Find((TaskListInfo p) => p.TaskListId == pTaskTempleteListId);
            if (taskListInfo == null)
            {
                return false;
            }

            int num = taskListInfo.TaskIds[0];
            return num == pTaskTempleteNodeId;
        }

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

        protected void SetTaskDynamicInfo(TaskBase tempTaskBase, int pTaskNodeStatus, int pInstId)
        {
            if (tempTaskBase != null)
            {
                tempTaskBase.CurrentState = (TASKSTATE)pTaskNodeStatus;
                tempTaskBase.ServeTaskInstId = pInstId;
            }
        }

        protected TaskBase SetTaskDynamicInfo(string pTaskNodeId, int pTaskNodeStatus, int pInstId)
        {
            int num = 0;
            int.TryParse(pTaskNodeId, out num);
            TaskBase taskBase = GetTaskBase(num);
            if (taskBase != null)
            {
                taskBase.CurrentState = (TASKSTATE)pTaskNodeStatus;
                taskBase.ServeTaskInstId = pInstId;
                return taskBase;
            }

            return null;
        }

        protected bool CheckIsTaskListId(int pTaskId)
        {
            TaskListInfo taskListInfo = taskList.TaskLists.Find((TaskListInfo p) => p.TaskListId == pTaskId);
            return taskListInfo != null;
        }

        public TaskBase GetTaskBaseOfFirstList(int listId)
        {
            return FullTaskInfo.allTask.Find((TaskBase p) => p.TaskTempleteListId == listId && p.TaskTempleteListIndex == 0);
        }

        public TaskBase GetTaskBase(int pNodeId)
        {
            if (pNodeId <= 0)
            {
                return null;
            }

            TaskBase taskBase = FullTaskInfo.allTask.Find((TaskBase p) => p.TaskTempleteNodeId == pNodeId || p.ServeTaskId == pNodeId || p.ServeTaskInstId == pNodeId);
            if (taskBase != null)
            {
                return taskBase;
            }

            return null;
        }

        public TaskBase GetTaskBaseByListId(int pListId)
        {
            if (pListId <= 0)
            {
                return null;
            }

            TaskBase taskBase = FullTaskInfo.allTask.Find((TaskBase p) => p.TaskTempleteListId == pListId || p.ServeTaskListId == pListId);
            if (taskBase != null)
            {
                return taskBase;
            }

            return null;
        }
        #endregion
    }
}
