/*
 * Runs the task facade from start to finish against an in-process server. It reads tasks.json and
 * tasklists.json from the output folder, puts a client built on a TaskServer into the client
 * cache, and initialises the facade with a fixed tenant and role. After it attaches console
 * handlers for callbacks and task events, it runs a fixed sequence of steps and prints every
 * task's state after each one, ending with two pushed messages and Quit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AlroNo;
using GameNetClient;
using GameServer;
using HTTPClient;
using ServerMsg.Push;

namespace Example
{
    // The condition checker named in tasks.json: gives the count that the example sets.
    public class CollectedCount : ConditionCurrentNumBase
    {
        /// <summary>
        /// This is static, so every instance shares it; Main sets it to 5 just before the condition
        /// refresh step, and GetNum returns the last value set.
        /// </summary>
        public static int Count = 0;

        public override int GetNum()
        {
            return Count;
        }
    }

    public static class Program
    {
        private const ulong RoleId = 7;
        private const string TenantId = "tenant1";

        public static void Main()
        {
            string taskInfo = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "tasks.json"));
            string taskLists = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "tasklists.json"));
            InProcessGameClient client = new InProcessGameClient(new TaskServer(taskLists));
            // The client is added to the cache before the facade is built, so it is already there
            // when Init runs.
            GameClientCacheMgr.GetInstance().AddCacheClient("3DLearningSpace_MQTTHttpClient", client);

            TaskSystemFacade facade = new TaskSystemFacade();
            Console.WriteLine("Init");
            facade.Init(taskInfo, taskLists, TenantId, "", RoleId);
            // These handlers are attached after Init, so nothing the facade reports during Init
            // reaches them.
            facade.taskDataUpdateCb += (nodeId, state, listId) => Console.WriteLine("  callback: node " + nodeId + " " + state + " list " + listId);
            facade.taskProgressDataUpdateCb += (dataType, data) => Console.WriteLine("  progress: type " + dataType + " " + string.Join(", ", data));
            foreach (string name in new[] { TaskEvent.TASKEVENT_START, TaskEvent.TASKEVENT_FINISH, TaskEvent.TASKEVENT_RECEIVEREWARD })
            {
                // Each lambda captures its own loop variable, so each listener prints the event
                // name it was registered for.
                MessageHelper.AddListener(name, nodeId => Console.WriteLine("  event: " + name + " node " + nodeId));
            }
            Print(facade);

            Step("GetRelatedId", facade, () => facade.GetRelatedId());
            Step("LoadTasks", facade, () => facade.LoadTasks());
            Step("StartTaskByListId(1)", facade, () => facade.StartTaskByListId(1));
            CollectedCount.Count = 5;
            Step("RefreshConditonInfo, count 5", facade, () => facade.RefreshConditonInfo());
            Step("FinishTask(101)", facade, () => facade.FinishTask(101));
            Step("ReceiveReward(101)", facade, () => facade.ReceiveReward(101, p => Console.WriteLine("  reward: money " + p.reward.money + " exp " + p.reward.exp)));
            Step("StartTask(102)", facade, () => facade.StartTask(102));
            Step("GiveUpTask(102)", facade, () => facade.GiveUpTask(102));
            // The route is a format pattern whose placeholder takes the role id, and the JSON text
            // is published through the in-process client.
            Step("update_task_data push", facade, () => client.Publish(string.Format(new update_task_dataPush().route, RoleId),
                "{\"event\":\"update_task_data\",\"data\":{\"arrTaskId\":[\"1002\"],\"arrTaskInst\":[{\"id\":9,\"taskId\":1002,\"taskNodeId\":201,\"taskNodeStatus\":1}]}}"));
            // This route takes the tenant id and then the role id.
            Step("updateTaskProgressData push", facade, () => client.Publish(string.Format(new update_task_process_dataPush().route, TenantId, RoleId),
                "{\"dataType\":1,\"data\":[{\"taskNodeId\":201,\"num\":2}]}"));
            Step("Quit", facade, () => facade.Quit());
        }

        /// <summary>
        /// Prints the step name, runs the step, then prints the full task state so each step's
        /// effect shows.
        /// </summary>
        private static void Step(string step, TaskSystemFacade facade, Action action)
        {
            Console.WriteLine(step);
            action();
            Print(facade);
        }

        private static void Print(TaskSystemFacade facade)
        {
            foreach (TaskBase task in facade.FullTaskInfo.allTask)
            {
                // Each condition becomes its description followed by its current and total counts.
                List<string> conditions = task.ConditionInfoList.ConvertAll(p => p.Desc + " " + p.CurrentNum + "/" + p.TotalNum);
                Console.WriteLine("  node " + task.TaskTempleteNodeId + " list " + task.TaskTempleteListId + " server list " + task.ServeTaskListId
                    + " inst " + task.ServeTaskInstId + " " + task.CurrentState + " [" + string.Join(", ", conditions) + "]");
            }
        }
    }
}
