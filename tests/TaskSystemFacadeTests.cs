/*
 * Runs TaskSystemFacade end to end against the in-process TaskServer. The constructor registers an
 * InProcessGameClient for that server under the key the facade looks up, calls Init with the
 * config below, and records every task event and data-update callback as short strings that the
 * tests compare. Requests go from the facade through the client to the server as JSON text, and
 * the tests act out server pushes with Publish on the routes the facade subscribed to. xUnit
 * builds a new instance for each test, so each test gets a fresh server with no instances, where
 * instance ids count from 1. Dispose removes the static listeners and quits the facade.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlroNo;
using GameNetClient;
using GameServer;
using HTTPClient;
using LitJson;
using quest.roleTaskHandler;
using ServerMsg.Push;
using Xunit;

namespace TaskSystem.Tests
{
    // The condition checker named in the test config.
    public class FixedCount : ConditionCurrentNumBase
    {
        /// <summary>
        /// This is static because the facade creates each checker from its type name. Every
        /// FixedCount it makes reads the value a test sets here, and the constructor resets it to
        /// 0.
        /// </summary>
        public static int Count = 0;

        public override int GetNum()
        {
            // Gives the same count for every condition. Capping at TotalNum is left to the facade,
            // as RefreshConditonInfo_CapsAtTotalAndFillsOnceFinished checks.
            return Count;
        }
    }

    public class TaskSystemFacadeTests : IDisposable
    {
        /// <summary>
        /// Sent as role_id in each request. The server keeps instances per role, and both push
        /// routes are built from this id.
        /// </summary>
        private const ulong RoleId = 7;
        private const string TenantId = "t1";
        /// <summary>
        /// The tests register their client under this key and call Init without a key, so they rely
        /// on this being the key the facade uses by default.
        /// </summary>
        private const string ClientKey = "3DLearningSpace_MQTTHttpClient";
        // Chain 3's node 301 has no task in the config.
        private const string TaskLists = """{"appId":"app","TaskLists":[{"TaskListId":1,"TaskIds":[101,102]},{"TaskListId":2,"TaskIds":[201]},{"TaskListId":3,"TaskIds":[301]}]}""";
        /// <summary>
        /// The four process entries that every task shares. A type reads assembly|namespace|class,
        /// and the StartProcess params are checked later through jsonData.
        /// </summary>
        private const string Processes = """
            "UnlockProcess": { "type": "TaskSystem|AlroNo|ProcessBase", "params": {} },
            "StartProcess": { "type": "TaskSystem|AlroNo|ProcessBase", "params": { "npc": "smith" } },
            "FinishProcess": { "type": "TaskSystem|AlroNo|ProcessBase", "params": {} },
            "ReceiveRewardProcess": { "type": "TaskSystem|AlroNo|ProcessBase", "params": {} }
            """;
        /// <summary>
        /// Task 101 uses the Conditions list together with ExtraInfo and Rewards. Task 102 uses the
        /// one-condition shorthand (descCondition, sum, IConditionCurrentNum) inside CommonInfo.
        /// Task 201 has neither. Node 301 of chain 3 has no entry at all.
        /// </summary>
        private const string Tasks = "[" + """
            { "Id": 101, "CommonInfo": { "title": "Gather", "desc": "Bring logs", "Type": "main",
                "Conditions": [
                  { "Desc": "logs", "TotalNum": 3, "IntParams": [1], "StrParams": ["log"], "IConditionCurrentNum": "TaskSystem.Tests|TaskSystem.Tests|FixedCount" },
                  { "Desc": "planks", "TotalNum": 10, "IConditionCurrentNum": "TaskSystem.Tests|TaskSystem.Tests|FixedCount" } ],
                "ExtraInfo": { "ShieldedByClient": true, "IntParams": [5], "StrParams": ["camp"] },
                "Rewards": [ { "RewardId": 1, "Count": 50 } ] },
            """ + Processes + """
            },
            { "Id": 102, "CommonInfo": { "title": "Fire", "desc": "Light it", "Type": "main",
                "descCondition": "fires", "sum": 1, "IConditionCurrentNum": "TaskSystem.Tests|TaskSystem.Tests|FixedCount" },
            """ + Processes + """
            },
            { "Id": 201, "CommonInfo": { "title": "Elder", "desc": "Talk", "Type": "side" },
            """ + Processes + "}]";

        /// <summary>
        /// Built from the same TaskLists that Init gets, so the chains get server ids 1001, 1002
        /// and 1003, with first nodes 101, 201 and 301.
        /// </summary>
        private readonly TaskServer m_Server = new TaskServer(TaskLists);
        private readonly InProcessGameClient m_Client;
        private readonly TaskSystemFacade m_Facade = new TaskSystemFacade();
        /// <summary>
        /// Each entry reads "event name, space, node id" and comes from the listeners added in the
        /// constructor.
        /// </summary>
        private readonly List<string> m_Events = new List<string>();
        /// <summary>
        /// Each entry reads "node id, state, list id". The list id is the template list id after
        /// LoadTasks and the server id string after a push. It is empty after a start, a finish or
        /// a give-up.
        /// </summary>
        private readonly List<string> m_Updates = new List<string>();
        /// <summary>
        /// Kept so that Dispose can remove the very same delegates that were added.
        /// </summary>
        private readonly Dictionary<string, Action<object>> m_Listeners = new Dictionary<string, Action<object>>();

        /// <summary>
        /// The data route's template takes the role id. The progress route's template takes the
        /// tenant id and then the role id.
        /// </summary>
        private static readonly string DataRoute = string.Format(new update_task_dataPush().route, RoleId);
        private static readonly string ProgressRoute = string.Format(new update_task_process_dataPush().route, TenantId, RoleId);

        public TaskSystemFacadeTests()
        {
            // FixedCount.Count is static, so each test starts it again from 0.
            FixedCount.Count = 0;
            m_Client = new InProcessGameClient(m_Server);
            // Registered before Init, because Init takes its client from this registry and
            // subscribes through it.
            GameClientCacheMgr.GetInstance().AddCacheClient(ClientKey, m_Client);
            Init();
            foreach (string name in new[] { TaskEvent.TASKEVENT_START, TaskEvent.TASKEVENT_FINISH, TaskEvent.TASKEVENT_RECEIVEREWARD })
            {
                // Each foreach pass has its own name variable, so each listener records its own
                // event name.
                m_Listeners[name] = nodeId => m_Events.Add(name + " " + nodeId);
                MessageHelper.AddListener(name, m_Listeners[name]);
            }
        }

        /// <summary>
        /// MessageHelper is static, so listeners left behind would keep recording into a finished
        /// test's list. Quit drops the facade's push subscriptions.
        /// </summary>
        public void Dispose()
        {
            foreach (KeyValuePair<string, Action<object>> listener in m_Listeners)
            {
                MessageHelper.RemoveListener(listener.Key, listener.Value);
            }
            m_Facade.Quit();
        }

        /// <summary>
        /// Some tests call this again partway through. The tasks are rebuilt from config while
        /// m_Server keeps the role's instances, which is what lets LoadTasks restore them.
        /// </summary>
        private void Init()
        {
            m_Facade.Init(Tasks, TaskLists, TenantId, "", RoleId);
            // Set after Init returns, and set again each time a test runs Init again.
            m_Facade.taskDataUpdateCb = (nodeId, state, listId) => m_Updates.Add(nodeId + " " + state + " " + listId);
        }

        private TaskBase Task(int nodeId)
        {
            // Looks the task up by template node id. Queries_FindTasksByNodeServerAndListIds shows
            // that GetTaskBase also matches a server instance id.
            return m_Facade.GetTaskBase(nodeId);
        }

        private void StartChainOne()
        {
            // GetRelatedId gives chain 1 its server id 1001, and LoadTasks unlocks 101. The start
            // then makes instance 1 at node 101 with status 1, which the facade shows as START.
            m_Facade.GetRelatedId();
            m_Facade.LoadTasks();
            m_Facade.StartTaskByListId(1);
            // Cleared so that each test sees only the events and updates of its own steps.
            m_Events.Clear();
            m_Updates.Clear();
        }

        [Fact]
        public void Init_BuildsEachTaskFromTheConfig()
        {
            TaskBase first = Task(101);
            // There are three tasks: 101 and 102 in list 1 at indexes 0 and 1, and 201. None of
            // them is unlocked before LoadTasks.
            Assert.Equal(3, m_Facade.FullTaskInfo.allTask.Count);
            Assert.Equal((1, 0, TASKSTATE.LOCK), (first.TaskTempleteListId, first.TaskTempleteListIndex, first.CurrentState));
            Assert.Equal((1, 1), (Task(102).TaskTempleteListId, Task(102).TaskTempleteListIndex));
            Assert.Equal(("Gather", "Bring logs", "main"), (first.title, first.desc, first.type));

            ConditionInfo logs = first.ConditionInfoList[0];
            Assert.Equal(2, first.ConditionInfoList.Count);
            Assert.Equal(("logs", 3, 101), (logs.Desc, logs.TotalNum, logs.TaskNodeId));
            Assert.Equal(new List<int> { 1 }, logs.IntParams);
            Assert.Equal(new List<string> { "log" }, logs.StrParams);
            // The checker that was built from its type name is handed back the very ConditionInfo
            // it belongs to.
            Assert.Same(logs, Assert.IsType<FixedCount>(logs.NumChecker).ConditionInfoData);

            // The shorthand in 102's CommonInfo makes exactly one condition.
            ConditionInfo older = Assert.Single(Task(102).ConditionInfoList);
            Assert.Equal(("fires", 1), (older.Desc, older.TotalNum));
            Assert.IsType<FixedCount>(older.NumChecker);

            Assert.True(first.ExtraInfo.ShieldedByClient);
            Assert.Equal(new List<int> { 5 }, first.ExtraInfo.IntParams);
            Assert.Equal(new List<string> { "camp" }, first.ExtraInfo.StrParams);
            // A task with no ExtraInfo in its config gets null, not an empty object.
            Assert.Null(Task(201).ExtraInfo);
            RewardInfo reward = Assert.Single(first.RewardInfoList);
            Assert.Equal((1, 50), (reward.RewardId, reward.Count));

            // Each state has its own process instance; no two states share one.
            Assert.Equal(4, new[] { first.UnlockProcess, first.StartProcess, first.FinishProcess, first.ReceiveRewardProcess }.Distinct().Count());
            Assert.Equal("smith", first.StartProcess.jsonData["npc"].ToString());
            Assert.Same(first, first.StartProcess.taskBase);

            // Publish gives the number of subscribers, so 1 shows that Init subscribed once to
            // each route.
            Assert.Equal(1, m_Client.Publish(DataRoute, """{"data":{}}"""));
            Assert.Equal(1, m_Client.Publish(ProgressRoute, "{}"));

            // The client is the one registered under the key given; Init drops the earlier one's pushes.
            InProcessGameClient other = new InProcessGameClient(new TaskServer(TaskLists));
            GameClientCacheMgr.GetInstance().AddCacheClient("other", other);
            // Init runs again with the other client's key, and the old client must be left with no
            // subscriber.
            m_Facade.Init(Tasks, TaskLists, TenantId, "", RoleId, "other");
            Assert.Equal(0, m_Client.Publish(ProgressRoute, "{}"));
            Assert.Equal(1, other.Publish(ProgressRoute, "{}"));
        }

        [Fact]
        public void Init_EmptyConfigLeavesItUninitialised()
        {
            bool answered = false;
            // A config of spaces only leaves the facade uninitialised: GetRelatedId never answers
            // and nothing subscribes.
            m_Facade.Init("  ", TaskLists, TenantId, "", RoleId);
            m_Facade.GetRelatedId(() => answered = true);

            Assert.False(answered);
            Assert.Empty(m_Facade.FullTaskInfo.allTask);
            Assert.Equal(0, m_Client.Publish(DataRoute, "{}"));
        }

        [Fact]
        public void GetRelatedId_MapsServerIdsToEachChainsFirstTask()
        {
            // The server answers "1001_1_101", "1002_2_201" and "1003_3_301", each being server
            // id, list id and first node. Each chain's first task takes the server list id and its
            // own node id.
            m_Facade.GetRelatedId();

            Assert.Equal((1001, 101), (Task(101).ServeTaskListId, Task(101).ServeTaskId));
            Assert.Equal((1002, 201), (Task(201).ServeTaskListId, Task(201).ServeTaskId));
            // 102 is not first in its chain, so it gets no server ids.
            Assert.Equal((0, 0), (Task(102).ServeTaskListId, Task(102).ServeTaskId));
        }

        [Fact]
        public void LoadTasks_UnlocksChainsRestoresInstancesAndCachesUnknownIds()
        {
            m_Facade.GetRelatedId();
            // There are no instances yet, so the server lists all three chains as free to start.
            // 101 and 201 unlock and 102 stays locked. 1003, whose node 301 has no task, is cached
            // by its id.
            m_Facade.LoadTasks();

            Assert.Equal((TASKSTATE.UNLOCK, TASKSTATE.LOCK, TASKSTATE.UNLOCK), (Task(101).CurrentState, Task(102).CurrentState, Task(201).CurrentState));
            Assert.Equal(new[] { 101, 201 }, m_Facade.FullTaskInfo.dealWithTaskList.Select(p => p.TaskTempleteNodeId));
            Assert.Equal(new[] { "101 UNLOCK 1", "201 UNLOCK 2" }, m_Updates);
            Assert.Contains("1003", m_Facade.FullTaskInfo.cacheUnlockTask.Keys);
            // Unlocking raises no task event.
            Assert.Empty(m_Events);

            // This makes instance 1 at node 101. The direct server request below then makes
            // instance 2 on chain 1003, without going through the facade.
            m_Facade.StartTaskByListId(1);
            m_Server.Handle("api/task/role_task/actions/start_task", """{"role_id":7,"task_id":1003}""");
            // Rebuilds the tasks over the same server. The load now lists only 1002 as free and
            // gives back instances 1 and 2.
            Init();
            m_Facade.GetRelatedId();
            m_Facade.LoadTasks();

            Assert.Equal((TASKSTATE.START, 1), (Task(101).CurrentState, Task(101).ServeTaskInstId));
            Assert.Equal(TASKSTATE.UNLOCK, Task(201).CurrentState);
            // Instance 2 sits at node 301, which has no task, so it is cached under that node id.
            Assert.Equal(2, m_Facade.FullTaskInfo.cacheTaskInstPush[301].id);
            Assert.DoesNotContain("1001", m_Facade.FullTaskInfo.cacheUnlockTask.Keys);
        }

        [Fact]
        public void StartTaskByListId_StartsTheFirstNode()
        {
            // Before GetRelatedId the chain has no server id: the server knows no such task.
            m_Facade.StartTaskByListId(1);
            // The empty answer leaves the task's state unchanged.
            Assert.Equal(TASKSTATE.LOCK, Task(101).CurrentState);

            m_Facade.GetRelatedId();
            m_Facade.StartTaskByListId(1);

            // Instance ids count from 1 on a fresh server, so this is instance 1.
            Assert.Equal((TASKSTATE.START, 1), (Task(101).CurrentState, Task(101).ServeTaskInstId));
            Assert.Contains(Task(101), m_Facade.FullTaskInfo.dealWithTaskList);
            Assert.Equal(new[] { "TASKEVENT_START 101" }, m_Events);
            // A start reports no list id, which is why the string ends in a space.
            Assert.Equal(new[] { "101 START " }, m_Updates);
        }

        [Fact]
        public void FinishTask_FinishesTheNode()
        {
            StartChainOne();
            m_Facade.FinishTask(101);

            Assert.Equal(TASKSTATE.FINISH, Task(101).CurrentState);
            Assert.Equal(new[] { "TASKEVENT_FINISH 101" }, m_Events);
            Assert.Equal(new[] { "101 FINISH " }, m_Updates);
        }

        [Fact]
        public void ReceiveReward_HandsTheInstanceOnUntilTheChainsLastNode()
        {
            FinishTaskResponse answer = null;
            StartChainOne();
            m_Facade.FinishTask(101);
            m_Facade.ReceiveReward(101, p => answer = p);

            Assert.Equal(1ul, answer.reward.money);
            // 101 keeps the reward state and lets go of the instance (-1). 102 takes instance 1
            // and shows as UNLOCK, which matches status 0.
            Assert.Equal((TASKSTATE.RECEIVEDAWARD, -1), (Task(101).CurrentState, Task(101).ServeTaskInstId));
            Assert.Equal((TASKSTATE.UNLOCK, 1), (Task(102).CurrentState, Task(102).ServeTaskInstId));
            Assert.Contains(Task(102), m_Facade.FullTaskInfo.dealWithTaskList);
            Assert.Equal(new[] { "TASKEVENT_FINISH 101", "TASKEVENT_RECEIVEREWARD 101" }, m_Events);

            m_Facade.StartTask(102);
            m_Facade.FinishTask(102);
            // Node 102 is in place 2 of 2, so exp is 2. No node follows it, so the server marks
            // the instance finished (finish 1, status 3).
            m_Facade.ReceiveReward(102, p => answer = p);

            Assert.Equal((2ul, 1), (answer.reward.exp, answer.inst.finish));
            // As the chain's last node, 102 keeps instance 1.
            Assert.Equal((TASKSTATE.RECEIVEDAWARD, 1), (Task(102).CurrentState, Task(102).ServeTaskInstId));
            Assert.Equal("TASKEVENT_RECEIVEREWARD 102", m_Events.Last());
        }

        [Fact]
        public void StartTask_StartsALaterNode()
        {
            StartChainOne();
            m_Facade.FinishTask(101);
            m_Facade.ReceiveReward(101);
            m_Events.Clear();
            // 102 now holds instance 1, so the start is sent for that instance.
            m_Facade.StartTask(102);

            Assert.Equal(TASKSTATE.START, Task(102).CurrentState);
            Assert.Equal(new[] { "TASKEVENT_START 102" }, m_Events);
        }

        [Fact]
        public void GiveUpTask_PutsTheNodeBackToTheServersState()
        {
            StartChainOne();
            // The server sets status 0 and adds module_node_id. The facade maps that to UNLOCK and
            // keeps the instance.
            m_Facade.GiveUpTask(101);

            Assert.Equal((TASKSTATE.UNLOCK, 1), (Task(101).CurrentState, Task(101).ServeTaskInstId));
            Assert.Equal(new[] { "101 UNLOCK " }, m_Updates);
        }

        [Fact]
        public void ByListIdForms_ActOnTheChainsTask()
        {
            StartChainOne();
            // The list-id forms accept either the template list id (1) or the server's list id
            // (1001, used below).
            m_Facade.GiveUpTaskByListId(1);
            Assert.Equal(TASKSTATE.UNLOCK, Task(101).CurrentState);

            m_Facade.StartTask(101);
            m_Facade.FinishTaskByListId(1001);
            Assert.Equal(TASKSTATE.FINISH, Task(101).CurrentState);

            m_Facade.ReceiveRewardByListId(1);
            Assert.Equal(TASKSTATE.RECEIVEDAWARD, Task(101).CurrentState);
            // As with ReceiveReward, the chain moves on to 102.
            Assert.Equal(TASKSTATE.UNLOCK, Task(102).CurrentState);
        }

        [Fact]
        public void TaskDataPush_UnlocksChainsAndAppliesStates()
        {
            // This is needed so that server id 1002 in the push resolves to task 201.
            m_Facade.GetRelatedId();
            // Instance ids 4 and 5 exist only in this push, and the facade takes them as given.
            // Status 2 maps to FINISH and status 3 to RECEIVEDAWARD; the other tests show 0 giving
            // UNLOCK and 1 giving START.
            m_Client.Publish(DataRoute, """
                {"event":"update_task_data","data":{"arrTaskId":["1002"],"arrTaskInst":[
                  {"id":4,"taskNodeId":101,"taskNodeStatus":2},{"id":5,"taskNodeId":102,"taskNodeStatus":3}]}}
                """);

            Assert.Equal((TASKSTATE.UNLOCK, TASKSTATE.FINISH, TASKSTATE.RECEIVEDAWARD), (Task(201).CurrentState, Task(101).CurrentState, Task(102).CurrentState));
            Assert.Equal(4, Task(101).ServeTaskInstId);
            // Tasks join the working list in the order the push handles them: the unlocks first,
            // then the instances in array order.
            Assert.Equal(new[] { 201, 101, 102 }, m_Facade.FullTaskInfo.dealWithTaskList.Select(p => p.TaskTempleteNodeId));
            Assert.Equal(new[] { "201 UNLOCK 1002", "101 FINISH ", "102 RECEIVEDAWARD " }, m_Updates);
            // A reward already received is not announced again.
            Assert.Equal(new[] { "TASKEVENT_FINISH 101" }, m_Events);

            // A state with no process ends the running one and leaves none.
            m_Client.Publish(DataRoute, """{"data":{"arrTaskInst":[{"id":6,"taskNodeId":201,"taskNodeStatus":4}]}}""");
            // Status 4 is such a state, and it maps to DEFAULT.
            Assert.Equal(TASKSTATE.DEFAULT, Task(201).CurrentState);
            Assert.Null(Task(201).CurrentProcess);
        }

        [Fact]
        public void ProgressPush_ReachesTheCallback()
        {
            int dataType = 0;
            List<JsonData> data = null;
            m_Facade.taskProgressDataUpdateCb = (type, items) => { dataType = type; data = items; };
            // The progress push hands its dataType and the items of its data array, in order, to
            // the callback.
            m_Client.Publish(ProgressRoute, """{"dataType":2,"data":[{"n":1},{"n":2}]}""");

            Assert.Equal(2, dataType);
            Assert.Equal(new[] { "1", "2" }, data.Select(p => p["n"].ToString()));
        }

        [Fact]
        public void RefreshConditonInfo_CapsAtTotalAndFillsOnceFinished()
        {
            StartChainOne();
            FixedCount.Count = 5;
            // A count of 5 against totals of 3 and 10 gives 3 (capped at the total) and 5.
            m_Facade.RefreshConditonInfo();

            Assert.Equal(new[] { 3, 5 }, Task(101).ConditionInfoList.Select(p => p.CurrentNum));
            // 102 has not been started, and its count stays at 0.
            Assert.Equal(0, Task(102).ConditionInfoList[0].CurrentNum);

            FixedCount.Count = 0;
            // With the count back at 0, finishing still fills each condition to its total: 3 and
            // 10.
            m_Facade.FinishTask(101);
            Assert.Equal(new[] { 3, 10 }, Task(101).ConditionInfoList.Select(p => p.CurrentNum));
        }

        [Fact]
        public void Queries_FindTasksByNodeServerAndListIds()
        {
            StartChainOne();

            // 1 is not a node id but it is 101's server instance id. 0 and 999 match neither a
            // node id nor an instance id.
            Assert.Same(Task(101), m_Facade.GetTaskBase(1));
            Assert.Null(m_Facade.GetTaskBase(0));
            Assert.Null(m_Facade.GetTaskBase(999));
            // Found by server list id (1002) or by template list id (1). 0 matches neither.
            Assert.Same(Task(201), m_Facade.GetTaskBaseByListId(1002));
            Assert.Same(Task(101), m_Facade.GetTaskBaseByListId(1));
            Assert.Null(m_Facade.GetTaskBaseByListId(0));
            // Takes the template list id.
            Assert.Same(Task(201), m_Facade.GetTaskBaseOfFirstList(2));
            Assert.True(m_Facade.CheckIsTaskListFirstTask(1, 101));
            Assert.False(m_Facade.CheckIsTaskListFirstTask(1, 102));
            // List 9 does not exist, so the answer is false.
            Assert.False(m_Facade.CheckIsTaskListFirstTask(9, 101));
        }

        [Fact]
        public void Quit_DropsCallbacksPushesAndTasks()
        {
            m_Facade.taskProgressDataUpdateCb = (type, items) => { };
            // Quit clears both callbacks and all tasks and unsubscribes both push routes, so
            // Publish finds no subscriber.
            m_Facade.Quit();

            Assert.Null(m_Facade.taskDataUpdateCb);
            Assert.Null(m_Facade.taskProgressDataUpdateCb);
            Assert.Empty(m_Facade.FullTaskInfo.allTask);
            Assert.Equal(0, m_Client.Publish(DataRoute, "{}"));
            Assert.Equal(0, m_Client.Publish(ProgressRoute, "{}"));
        }
    }
}
