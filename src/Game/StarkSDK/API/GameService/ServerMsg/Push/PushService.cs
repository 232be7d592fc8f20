/*
 * Declares the client side of two server pushes about role tasks and the JSON shapes they carry.
 * PushService wraps an INDGameClient and only forwards subscribe and unsubscribe calls. Each call
 * is typed by the push class, so a handler receives an update_task_dataPush or an
 * update_task_process_dataPush once the client has decoded one. Each push class sets its route
 * template in its constructor and fills itself in DeSerialize. update_task_dataPush reads an event
 * name plus an UnlockTaskListPushData, which holds task ids and TaskInstPush records, while
 * update_task_process_dataPush keeps its entries as raw JsonData. TaskInst has the same task
 * fields as TaskInstPush, but under snake_case keys.
 */
using GameNetClient;
using HTTPModule;
using LitJson;
using System;
using System.Collections.Generic;

namespace ServerMsg.Push
{
    public class PushService
    {
        /// <summary>
        /// Set once in the constructor. Every method below only delegates to it, so the service
        /// keeps no subscription state of its own.
        /// </summary>
        INDGameClient client;
        public PushService(INDGameClient client)
        {
            this.client = client;
        }
        
        /// <summary>
        /// The handler and route go to the client unchanged. The generic type is inferred from the
        /// handler's parameter type, matching the explicit type used when subscribing.
        /// </summary>
        public void UnSubscribe_update_task_dataPush(Action<update_task_dataPush> handler, string route = null)
        {
            client.UnSubscribe(handler, route);
        }

        /// <summary>
        /// The explicit type argument names the class the client builds for pushes on this route. A
        /// null route is passed through as is.
        /// </summary>
        public void Subscribe_update_task_data_Push(Action<update_task_dataPush> handler, string route = null)
        {
            client.Subscribe<update_task_dataPush>(handler, route);
        }

        /// <summary>
        /// Counterpart of Subscribe_update_task_progress_data_Push. The handler type fixes the push
        /// class to update_task_process_dataPush.
        /// </summary>
        public void UnSubscribe_update_task_progress_dataPush(Action<update_task_process_dataPush> handler, string route = null)
        {
            client.UnSubscribe(handler, route);
        }

        /// <summary>
        /// Note the class name update_task_process_dataPush, not progress. The method names and the
        /// class name differ here.
        /// </summary>
        public void Subscribe_update_task_progress_data_Push(Action<update_task_process_dataPush> handler, string route = null)
        {
            client.Subscribe<update_task_process_dataPush>(handler, route);
        }

    }

    /// <summary>
    /// Task record under snake_case JSON keys. LoadTaskResponse and FinishTaskResponse decode it,
    /// while TaskInstPush holds the same fields under camelCase keys.
    /// </summary>
    public class TaskInst : MsgBase
    {
        /** 角色任务记录ID */
        public int id;
        /** 角色ID */
        public int role_id;
        /// <summary>
        /// Account ID, as the matching field is labelled in the task responses.
        /// </summary>
        public int user_id;
        /** 任务ID */
        public int task_id;
        /** 任务是否完成 */
        public int finish;
        /** 当前任务节点ID */
        public int task_node_id;
        /** 当前任务节点状态 */
        public int task_node_status;
        /** 开始当前任务节点的时间 */
        public int task_node_start_time;
        /** 当前的moduleId */
        public string module_id;

        /// <summary>
        /// Reads and writes the same nine keys as Serialize, so renaming a field means changing its
        /// key string in both methods.
        /// </summary>
        public override void DeSerialize(JsonData json)
        {
            id = JsonHelper.ReadBaseType<int>(json, "id");
            role_id = JsonHelper.ReadBaseType<int>(json, "role_id");
            user_id = JsonHelper.ReadBaseType<int>(json, "user_id");
            task_id = JsonHelper.ReadBaseType<int>(json, "task_id");
            finish = JsonHelper.ReadBaseType<int>(json, "finish");
            task_node_id = JsonHelper.ReadBaseType<int>(json, "task_node_id");
            task_node_status = JsonHelper.ReadBaseType<int>(json, "task_node_status");
            task_node_start_time = JsonHelper.ReadBaseType<int>(json, "task_node_start_time");
            module_id = JsonHelper.ReadBaseType<string>(json, "module_id");
        }
        public override void Serialize(JsonData json)
        {
            JsonHelper.WriteBaseType(json, "id", id);
            JsonHelper.WriteBaseType(json, "role_id", role_id);
            JsonHelper.WriteBaseType(json, "user_id", user_id);
            JsonHelper.WriteBaseType(json, "task_id", task_id);
            JsonHelper.WriteBaseType(json, "finish", finish);
            JsonHelper.WriteBaseType(json, "task_node_id", task_node_id);
            JsonHelper.WriteBaseType(json, "task_node_status", task_node_status);
            JsonHelper.WriteBaseType(json, "task_node_start_time", task_node_start_time);
            JsonHelper.WriteBaseType(json, "module_id", module_id);
        }
    }

    /// <summary>
    /// Same nine fields as TaskInst, but the names and JSON keys are camelCase, such as taskNodeId.
    /// It is used for the records inside the update_task_data push.
    /// </summary>
    public class TaskInstPush : MsgBase
    {
        /** 角色任务记录ID */
        public int id;
        /** 角色ID */
        public int roleId;
        public int userId;
        /** 任务ID */
        public int taskId;
        /** 任务是否完成 */
        public int finish;
        /** 当前任务节点ID */
        public int taskNodeId;
        /** 当前任务节点状态 */
        public int taskNodeStatus;
        /** 开始当前任务节点的时间 */
        public int taskNodeStartTime;
        /** 当前的moduleId */
        public string moduleId;

        /// <summary>
        /// Every key here is camelCase. JSON with snake_case keys from the HTTP replies belongs to
        /// TaskInst instead.
        /// </summary>
        public override void DeSerialize(JsonData json)
        {
            id = JsonHelper.ReadBaseType<int>(json, "id");
            roleId = JsonHelper.ReadBaseType<int>(json, "roleId");
            userId = JsonHelper.ReadBaseType<int>(json, "userId");
            taskId = JsonHelper.ReadBaseType<int>(json, "taskId");
            finish = JsonHelper.ReadBaseType<int>(json, "finish");
            taskNodeId = JsonHelper.ReadBaseType<int>(json, "taskNodeId");
            taskNodeStatus = JsonHelper.ReadBaseType<int>(json, "taskNodeStatus");
            taskNodeStartTime = JsonHelper.ReadBaseType<int>(json, "taskNodeStartTime");
            moduleId = JsonHelper.ReadBaseType<string>(json, "moduleId");
        }
        public override void Serialize(JsonData json)
        {
            JsonHelper.WriteBaseType(json, "id", id);
            JsonHelper.WriteBaseType(json, "roleId", roleId);
            JsonHelper.WriteBaseType(json, "userId", userId);
            JsonHelper.WriteBaseType(json, "taskId", taskId);
            JsonHelper.WriteBaseType(json, "finish", finish);
            JsonHelper.WriteBaseType(json, "taskNodeId", taskNodeId);
            JsonHelper.WriteBaseType(json, "taskNodeStatus", taskNodeStatus);
            JsonHelper.WriteBaseType(json, "taskNodeStartTime", taskNodeStartTime);
            JsonHelper.WriteBaseType(json, "moduleId", moduleId);
        }
    }

    /// <summary>
    /// Payload of the update_task_data push. The field names are snake_case, but the JSON keys are
    /// arrTaskId and arrTaskInst.
    /// </summary>
    public class UnlockTaskListPushData : MsgBase
    {

        public List<string> arr_task_id;
        /// <summary>
        /// Each entry is decoded by TaskInstPush.DeSerialize, so the entries expect camelCase keys.
        /// </summary>
        public List<TaskInstPush> arr_task_inst;

        public override void DeSerialize(JsonData json)
        {
            arr_task_id = JsonHelper.ReadArrayBaseType<string>(json, "arrTaskId");
            arr_task_inst = JsonHelper.ReadArrayClass<TaskInstPush>(json, "arrTaskInst");

        }
        public override void Serialize(JsonData json)
        {
            JsonHelper.WriteArrayBaseType(json, "arrTaskId", arr_task_id);
            JsonHelper.WriteArrayClass(json, "arrTaskInst", arr_task_inst);
        }

    }

    /// <summary>
    /// Push that carries an event name and an UnlockTaskListPushData, decoded through its nested
    /// class.
    /// </summary>
    public class update_task_dataPush : MsgBaseResponse
    {
        /// <summary>
        /// Filled from the JSON key "event". Because event is a C# keyword, the field carries a
        /// different name.
        /// </summary>
        public string eventName;
        public UnlockTaskListPushData data;

        public update_task_dataPush()
        {
            // Route template with one {0} slot. The progress push below has two slots and a tenant
            // prefix.
            route = "/server/task/roleId/{0}/update_task_data";
        }

        public override void DeSerialize(JsonData json)
        {
            eventName = JsonHelper.ReadBaseType<string>(json, "event");
            // The nested object is decoded by UnlockTaskListPushData.DeSerialize, which reads
            // arrTaskId and arrTaskInst.
            data = JsonHelper.ReadClass<UnlockTaskListPushData>(json, "data");
        }
        public override void Serialize(JsonData json)
        {
            JsonHelper.WriteBaseType(json, "event", eventName);
            JsonHelper.WriteClass(json, "data", data);
        }
    }

    /// <summary>
    /// Keeps each entry in data as untouched JsonData rather than a typed class. The entries come
    /// with the integer dataType.
    /// </summary>
    public class update_task_process_dataPush : MsgBaseResponse
    {
        public int dataType;
        /// <summary>
        /// Created empty at construction. DeSerialize appends to this list and never clears it, so
        /// reading twice into one instance keeps the earlier entries.
        /// </summary>
        public List<JsonData> data = new List<JsonData>();

        public update_task_process_dataPush()
        {
            // Template with two slots, {0} after tenant and {1} after roleId.
            route = "tenant/{0}/server/task/roleId/{1}/updateTaskProgressData";
        }

        public override void DeSerialize(JsonData json)
        {
            dataType = JsonHelper.ReadBaseType<int>(json, "dataType");
            // If data is missing or is not an array, the list stays as it was and only dataType is
            // set.
            if (json.ContainsKey("data") && json["data"].IsArray)
            {
                foreach (JsonData task in json["data"])
                {
                    data.Add(task);
                }
            }
        }
        public override void Serialize(JsonData json)
        {
        }
    }

}
