/*
 * Wraps seven role-task HTTP calls: loading editor task ids, loading a role's tasks, starting a
 * task, starting a task node, advancing a task, finishing a task and giving one up.
 * RoleTaskHandlerService holds an INDGameClient, and each SendRequest method hands a request
 * object and a typed callback to it. The response class named in the type argument is the class
 * the reply is decoded into. Each request class sets its route and the POST method in its
 * constructor and writes its fields in Serialize. Each response class repeats the request's route
 * and reads its fields in DeSerialize.
 */
using GameNetClient;
using HTTPModule;
using LitJson;
using System;
using System.Collections.Generic;

namespace quest.roleTaskHandler
{
    public class RoleTaskHandlerService
    {
        /// <summary>
        /// The service's only state. No method checks it for null or keeps anything between calls.
        /// </summary>
        INDGameClient client;
        public RoleTaskHandlerService(INDGameClient client)
        {
            this.client = client;
        }

        /// <summary>
        /// The reply reaches the caller only through handler. The type argument names the class the
        /// client decodes it into.
        /// </summary>
        public void SendRequestLoadTaskEditor(LoadTaskEditorRequest request, Action<LoadTaskEditorResponse> handler)
        {
            client.SendRequest<LoadTaskEditorResponse>(request, handler);
        }

        /// <summary>
        /// The request needs role_id and app_id. The reply holds task ids plus full task records as
        /// ServerMsg.Push.TaskInst.
        /// </summary>
        public void SendRequestLoadTask(LoadTaskRequest request, Action<LoadTaskResponse> handler)
        {
            client.SendRequest<LoadTaskResponse>(request, handler);
        }

        /// <summary>
        /// The request needs role_id and task_id. The reply is a single flat task record in
        /// StartTaskResponse.
        /// </summary>
        public void SendRequestStartTask(StartTaskRequest request, Action<StartTaskResponse> handler)
        {
            client.SendRequest<StartTaskResponse>(request, handler);
        }

        /// <summary>
        /// Targets an existing task record through task_inst_id rather than a task id. The reply
        /// has the same flat record shape.
        /// </summary>
        public void SendRequestStartTaskNode(StartTaskNodeRequest request, Action<StartTaskNodeResponse> handler)
        {
            client.SendRequest<StartTaskNodeResponse>(request, handler);
        }

        /// <summary>
        /// Same inputs as start-node: role_id plus task_inst_id. The reply is decoded as the same
        /// flat record.
        /// </summary>
        public void SendRequestProcessTask(ProcessTaskRequest request, Action<ProcessTaskResponse> handler)
        {
            client.SendRequest<ProcessTaskResponse>(request, handler);
        }

        /// <summary>
        /// Unlike the other replies, this reply nests a Reward and the updated record as TaskInst.
        /// </summary>
        public void SendRequestFinishTask(FinishTaskRequest request, Action<FinishTaskResponse> handler)
        {
            client.SendRequest<FinishTaskResponse>(request, handler);
        }

        /// <summary>
        /// The reply adds module_node_id to the flat record fields.
        /// </summary>
        public void SendRequestGiveupTask(GiveupTaskRequest request, Action<GiveupTaskResponse> handler)
        {
            client.SendRequest<GiveupTaskResponse>(request, handler);
        }

    }

    //loadTaskEditor
    public class LoadTaskEditorRequest : HttpMsgRequest
    {
        /// <summary>
        /// The only field sent, written and read under the key app_id.
        /// </summary>
        public string app_id;

        public LoadTaskEditorRequest()
        {

            // Route and POST are fixed here, so callers only fill app_id before sending.
            route = "api/task/role_task/actions/load_task_editor";
            method = HTTPMethods.Post;
        }
        public override void DeSerialize(JsonData json)
        {
            app_id = JsonHelper.ReadBaseType<string>(json, "app_id");
        }
        public override void Serialize(JsonData json)
        {
            JsonHelper.WriteBaseType(json, "app_id", app_id);
        }
    }

    /// <summary>
    /// Holds only the list of task id strings from arr_gametask_id.
    /// </summary>
    public class LoadTaskEditorResponse : HttpMsgResponse
    {
        public List<string> arr_gametask_id;

        public LoadTaskEditorResponse() : base()
        {
            // Starts empty, so the field is not null before DeSerialize runs. DeSerialize then
            // replaces it with whatever ReadArrayBaseType returns.
            arr_gametask_id = new List<string>();
            // Same route string as LoadTaskEditorRequest.
            route = "api/task/role_task/actions/load_task_editor";
        }
        public override void DeSerialize(JsonData json)
        {
            // Replaces the list built in the constructor instead of adding to it.
            arr_gametask_id = JsonHelper.ReadArrayBaseType<string>(json, "arr_gametask_id");
        }
        public override void Serialize(JsonData json)
        {
            JsonHelper.WriteArrayBaseType(json, "arr_gametask_id", arr_gametask_id);

        }
    }

    //loadTask
    public class LoadTaskRequest : HttpMsgRequest
    {
        /** 角色ID */
        public ulong role_id;

        /** appid */
        public string app_id;

        public LoadTaskRequest()
        {

            // The path ends in load_Task with a capital T, and LoadTaskResponse uses the identical
            // string.
            route = "api/task/role_task/actions/load_Task";
            method = HTTPMethods.Post;
        }
        public override void DeSerialize(JsonData json)
        {
            // role_id is read as ulong here, while the responses read their role_id as int.
            role_id = JsonHelper.ReadBaseType<ulong>(json, "role_id");
            app_id = JsonHelper.ReadBaseType<string>(json, "app_id");
        }
        public override void Serialize(JsonData json)
        {
            JsonHelper.WriteBaseType(json, "role_id", role_id);
            JsonHelper.WriteBaseType(json, "app_id", app_id);
        }
    }

    /// <summary>
    /// Pairs a list of task id strings with a list of task records. The shown code does not check
    /// that the two lists have equal counts.
    /// </summary>
    public class LoadTaskResponse : HttpMsgResponse
    {
        public List<string> arr_task_id;
        public List<ServerMsg.Push.TaskInst> arr_task_inst;

        public LoadTaskResponse() : base()
        {
            // Both lists start empty. DeSerialize then replaces them with the decoded arrays.
            arr_task_id = new List<string>();
            arr_task_inst = new List<ServerMsg.Push.TaskInst>();
            route = "api/task/role_task/actions/load_Task";
        }
        public override void DeSerialize(JsonData json)
        {
            arr_task_id = JsonHelper.ReadArrayBaseType<string>(json, "arr_task_id");
            // Entries use TaskInst, so they expect snake_case keys such as task_node_id, unlike
            // the camelCase records in the update_task_data push.
            arr_task_inst = JsonHelper.ReadArrayClass<ServerMsg.Push.TaskInst>(json, "arr_task_inst");
        }
        public override void Serialize(JsonData json)
        {
            JsonHelper.WriteArrayBaseType(json, "arr_task_id", arr_task_id);
            JsonHelper.WriteArrayClass(json, "arr_task_inst", arr_task_inst);
        }

    }

    //startTask
    public class StartTaskRequest : HttpMsgRequest
    {
        /** 角色ID */
        public ulong role_id;
        /** 任务ID */
        public int task_id;

        /// <summary>
        /// Only route and method are set. role_id and task_id stay 0 until the caller assigns them.
        /// </summary>
        public StartTaskRequest()
        {
            route = "api/task/role_task/actions/start_task";
            method = HTTPMethods.Post;
        }
        /// <summary>
        /// A request can also be read back from JSON under the same two keys Serialize writes.
        /// </summary>
        public override void DeSerialize(JsonData json)
        {
            role_id = JsonHelper.ReadBaseType<ulong>(json, "role_id");
            task_id = JsonHelper.ReadBaseType<int>(json, "task_id");
        }
        public override void Serialize(JsonData json)
        {
            JsonHelper.WriteBaseType(json, "role_id", role_id);
            JsonHelper.WriteBaseType(json, "task_id", task_id);
        }
    }

    /// <summary>
    /// Flat copy of one task record: the same eight fields and keys as TaskInst, without module_id.
    /// </summary>
    public class StartTaskResponse : HttpMsgResponse
    {
        /** 角色任务记录ID */
        public int id;
        /** 角色ID */
        public int role_id;
        /** 账号ID */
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

        /// <summary>
        /// Same route string as StartTaskRequest.
        /// </summary>
        public StartTaskResponse() : base()
        {
            route = "api/task/role_task/actions/start_task";
        }
        /// <summary>
        /// Each call names its own key, so these reads pair with Serialize by key, not by position.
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
        }

    }

    //startTaskNode
    public class StartTaskNodeRequest : HttpMsgRequest
    {
        /** 角色ID */
        public ulong role_id;
        /// <summary>
        /// Sent under the key task_inst_id next to role_id. No task_id is sent.
        /// </summary>
        public int task_inst_id;

        public StartTaskNodeRequest()
        {
            route = "api/task/role_task/actions/start_task_node";
            method = HTTPMethods.Post;
        }
        public override void DeSerialize(JsonData json)
        {
            role_id = JsonHelper.ReadBaseType<ulong>(json, "role_id");
            task_inst_id = JsonHelper.ReadBaseType<int>(json, "task_inst_id");
        }
        public override void Serialize(JsonData json)
        {
            JsonHelper.WriteBaseType(json, "role_id", role_id);
            JsonHelper.WriteBaseType(json, "task_inst_id", task_inst_id);
        }
    }

    /// <summary>
    /// Same eight-field shape and keys as StartTaskResponse. Changing one class does not change the
    /// other.
    /// </summary>
    public class StartTaskNodeResponse : HttpMsgResponse
    {
        /** 角色任务记录ID */
        public int id;
        /** 角色ID */
        public int role_id;
        /** 账号ID */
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

        /// <summary>
        /// Route repeats StartTaskNodeRequest's path.
        /// </summary>
        public StartTaskNodeResponse() : base()
        {
            route = "api/task/role_task/actions/start_task_node";
        }
        /// <summary>
        /// Reads the same eight snake_case keys as the start-task reply.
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
        }

    }

    //processTask
    public class ProcessTaskRequest : HttpMsgRequest
    {
        /** 角色ID */
        public ulong role_id;
        /// <summary>
        /// Sent under the key task_inst_id. Same request shape as start-node, finish and give-up.
        /// </summary>
        public int task_inst_id;

        public ProcessTaskRequest()
        {
            route = "api/task/role_task/actions/process_task";
            method = HTTPMethods.Post;
        }
        public override void DeSerialize(JsonData json)
        {
            role_id = JsonHelper.ReadBaseType<ulong>(json, "role_id");
            task_inst_id = JsonHelper.ReadBaseType<int>(json, "task_inst_id");
        }
        public override void Serialize(JsonData json)
        {
            JsonHelper.WriteBaseType(json, "role_id", role_id);
            JsonHelper.WriteBaseType(json, "task_inst_id", task_inst_id);
        }
    }

    /// <summary>
    /// Flat record with the same eight keys as the start and start-node replies.
    /// </summary>
    public class ProcessTaskResponse : HttpMsgResponse
    {
        /** 角色任务记录ID */
        public int id;
        /** 角色ID */
        public int role_id;
        /** 账号ID */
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

        /// <summary>
        /// Route repeats ProcessTaskRequest's path.
        /// </summary>
        public ProcessTaskResponse() : base()
        {
            route = "api/task/role_task/actions/process_task";
        }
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
        }

    }

    /// <summary>
    /// Read as the reward part of FinishTaskResponse. money and exp are both ulong under the keys
    /// money and exp.
    /// </summary>
    public class Reward : MsgBase
    {
        public ulong money;
        public ulong exp;
        public override void DeSerialize(JsonData json)
        {
            money = JsonHelper.ReadBaseType<ulong>(json, "money");
            exp = JsonHelper.ReadBaseType<ulong>(json, "exp");
        }
        public override void Serialize(JsonData json)
        {
            JsonHelper.WriteBaseType(json, "money", money);
            JsonHelper.WriteBaseType(json, "exp", exp);
        }
    }

    //finishTask
    public class FinishTaskRequest : HttpMsgRequest
    {
        /** 角色ID */
        public ulong role_id;
        /// <summary>
        /// Sent under the key task_inst_id, like the other per-record requests.
        /// </summary>
        public int task_inst_id;

        public FinishTaskRequest()
        {
            route = "api/task/role_task/actions/finish_task";
            method = HTTPMethods.Post;
        }
        public override void DeSerialize(JsonData json)
        {
            role_id = JsonHelper.ReadBaseType<ulong>(json, "role_id");
            task_inst_id = JsonHelper.ReadBaseType<int>(json, "task_inst_id");
        }
        public override void Serialize(JsonData json)
        {
            JsonHelper.WriteBaseType(json, "role_id", role_id);
            JsonHelper.WriteBaseType(json, "task_inst_id", task_inst_id);
        }
    }

    /// <summary>
    /// Nests objects rather than listing flat fields: a Reward, the record as TaskInst, and two
    /// node ids under before_ keys.
    /// </summary>
    public class FinishTaskResponse : HttpMsgResponse
    {
        public Reward reward;
        public ServerMsg.Push.TaskInst inst;
        public int before_node_id;
        public int before_module_node_id;

        public FinishTaskResponse() : base()
        {
            route = "api/task/role_task/actions/finish_task";
        }
        public override void DeSerialize(JsonData json)
        {
            // Nested reads go through each class's own DeSerialize, so Reward and TaskInst decide
            // their inner key names.
            reward = JsonHelper.ReadClass<Reward>(json, "reward");
            inst = JsonHelper.ReadClass<ServerMsg.Push.TaskInst>(json, "inst");
            before_node_id = JsonHelper.ReadBaseType<int>(json, "before_node_id");
            before_module_node_id = JsonHelper.ReadBaseType<int>(json, "before_module_node_id");
        }
        public override void Serialize(JsonData json)
        {
            // Nested objects are written through each class's Serialize, mirroring the reads
            // above.
            JsonHelper.WriteClass<Reward>(json, "reward", reward);
            JsonHelper.WriteClass<ServerMsg.Push.TaskInst>(json, "inst", inst);
            JsonHelper.WriteBaseType(json, "before_node_id", before_node_id);
            JsonHelper.WriteBaseType(json, "before_module_node_id", before_module_node_id);
        }

    }

    //giveupTask
    public class GiveupTaskRequest : HttpMsgRequest
    {
        /** 角色ID */
        public ulong role_id;
        /// <summary>
        /// Sent under the key task_inst_id, next to role_id.
        /// </summary>
        public int task_inst_id;

        public GiveupTaskRequest()
        {
            route = "api/task/role_task/actions/giveup_task";
            method = HTTPMethods.Post;
        }
        public override void DeSerialize(JsonData json)
        {
            role_id = JsonHelper.ReadBaseType<ulong>(json, "role_id");
            task_inst_id = JsonHelper.ReadBaseType<int>(json, "task_inst_id");
        }
        public override void Serialize(JsonData json)
        {
            JsonHelper.WriteBaseType(json, "role_id", role_id);
            JsonHelper.WriteBaseType(json, "task_inst_id", task_inst_id);
        }
    }

    /// <summary>
    /// Has one field more than the other flat replies: module_node_id, read between task_node_id
    /// and task_node_status.
    /// </summary>
    public class GiveupTaskResponse : HttpMsgResponse
    {
        /** 角色任务记录ID */
        public int id;
        /** 角色ID */
        public int role_id;
        public int user_id;
        /** 任务ID */
        public int task_id;
        /** 任务是否完成 */
        public int finish;
        /** 任务放弃的节点 */
        public int task_node_id;
        public int module_node_id;
        /** 当前任务节点状态 */
        public int task_node_status;
        /** 开始当前任务节点的时间 */
        public int task_node_start_time;

        /// <summary>
        /// Route repeats GiveupTaskRequest's path.
        /// </summary>
        public GiveupTaskResponse() : base()
        {
            route = "api/task/role_task/actions/giveup_task";
        }
        public override void DeSerialize(JsonData json)
        {
            id = JsonHelper.ReadBaseType<int>(json, "id");
            role_id = JsonHelper.ReadBaseType<int>(json, "role_id");
            user_id = JsonHelper.ReadBaseType<int>(json, "user_id");
            task_id = JsonHelper.ReadBaseType<int>(json, "task_id");
            finish = JsonHelper.ReadBaseType<int>(json, "finish");
            task_node_id = JsonHelper.ReadBaseType<int>(json, "task_node_id");
            // Only this reply reads module_node_id. Serialize writes it back in the same position.
            module_node_id = JsonHelper.ReadBaseType<int>(json, "module_node_id");
            task_node_status = JsonHelper.ReadBaseType<int>(json, "task_node_status");
            task_node_start_time = JsonHelper.ReadBaseType<int>(json, "task_node_start_time");
        }
        public override void Serialize(JsonData json)
        {
            JsonHelper.WriteBaseType(json, "id", id);
            JsonHelper.WriteBaseType(json, "role_id", role_id);
            JsonHelper.WriteBaseType(json, "user_id", user_id);
            JsonHelper.WriteBaseType(json, "task_id", task_id);
            JsonHelper.WriteBaseType(json, "finish", finish);
            JsonHelper.WriteBaseType(json, "task_node_id", task_node_id);
            JsonHelper.WriteBaseType(json, "module_node_id", module_node_id);
            JsonHelper.WriteBaseType(json, "task_node_status", task_node_status);
            JsonHelper.WriteBaseType(json, "task_node_start_time", task_node_start_time);
        }

    }

}
