// Plain in-memory stand-in for the game's task server (the real server is not rebuilt here).
// Built from the task-list JSON that TaskSystemFacade.Init gets (appId, TaskLists of TaskListId
// and TaskIds). A chain's server task id is 1000 + its TaskListId, node ids are the template
// node ids, instance ids count from 1, and each role keeps its own instances. Requests and
// answers are JSON text; an unknown task or instance id is answered with an empty object.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public class TaskServer
    {
        public const int ServerTaskIdBase = 1000;

        private readonly Dictionary<int, List<int>> m_Chains = new Dictionary<int, List<int>>();
        private readonly Dictionary<ulong, List<JsonObject>> m_InstsByRole = new Dictionary<ulong, List<JsonObject>>();
        private int m_LastInstId = 0;

        public TaskServer(string taskListJson)
        {
            foreach (JsonNode taskList in JsonNode.Parse(taskListJson)["TaskLists"].AsArray())
            {
                int serverTaskId = ServerTaskIdBase + (int)taskList["TaskListId"];
                m_Chains[serverTaskId] = taskList["TaskIds"].AsArray().Select(p => (int)p).ToList();
            }
        }

        public string Handle(string route, string body)
        {
            JsonObject request = JsonNode.Parse(body).AsObject();
            ulong roleId = request.ContainsKey("role_id") ? (ulong)request["role_id"] : 0;
            string action = route.Substring(route.LastIndexOf('/') + 1);
            switch (action)
            {
                case "load_task_editor":
                    return new JsonObject { ["arr_gametask_id"] = new JsonArray(m_Chains.Select(p => (JsonNode)(p.Key + "_" + (p.Key - ServerTaskIdBase) + "_" + p.Value[0])).ToArray()) }.ToJsonString();
                case "load_Task":
                    List<JsonObject> insts = Insts(roleId);
                    return new JsonObject
                    {
                        ["arr_task_id"] = new JsonArray(m_Chains.Keys.Where(id => !insts.Any(p => (int)p["task_id"] == id)).Select(id => (JsonNode)id.ToString()).ToArray()),
                        ["arr_task_inst"] = new JsonArray(insts.Select(p => p.DeepClone()).ToArray()),
                    }.ToJsonString();
                case "start_task":
                    return StartTask(roleId, (int)request["task_id"]);
            }

            JsonObject inst = Insts(roleId).Find(p => (int)p["id"] == (int)request["task_inst_id"]);
            if (inst == null)
            {
                return "{}";
            }

            switch (action)
            {
                case "start_task_node":
                    inst["task_node_status"] = 1;
                    break;
                case "process_task":
                    inst["task_node_status"] = 2;
                    break;
                case "finish_task":
                    return FinishTask(inst);
                case "giveup_task":
                    inst["task_node_status"] = 0;
                    JsonObject answer = (JsonObject)inst.DeepClone();
                    answer["module_node_id"] = (int)inst["task_node_id"];
                    return answer.ToJsonString();
            }
            return inst.ToJsonString();
        }

        private string StartTask(ulong roleId, int taskId)
        {
            if (!m_Chains.ContainsKey(taskId))
            {
                return "{}";
            }

            JsonObject inst = new JsonObject
            {
                ["id"] = ++m_LastInstId,
                ["role_id"] = roleId,
                ["task_id"] = taskId,
                ["finish"] = 0,
                ["task_node_id"] = m_Chains[taskId][0],
                ["task_node_status"] = 1,
            };
            Insts(roleId).Add(inst);
            return inst.ToJsonString();
        }

        // Reward money and exp are the finished node's 1-based place in its chain.
        private string FinishTask(JsonObject inst)
        {
            List<int> nodes = m_Chains[(int)inst["task_id"]];
            int beforeNodeId = (int)inst["task_node_id"];
            int place = nodes.IndexOf(beforeNodeId) + 1;
            if (place < nodes.Count)
            {
                inst["task_node_id"] = nodes[place];
                inst["task_node_status"] = 0;
            }
            else
            {
                inst["finish"] = 1;
                inst["task_node_status"] = 3;
            }

            return new JsonObject
            {
                ["reward"] = new JsonObject { ["money"] = place, ["exp"] = place },
                ["inst"] = inst.DeepClone(),
                ["before_node_id"] = beforeNodeId,
            }.ToJsonString();
        }

        private List<JsonObject> Insts(ulong roleId)
        {
            if (!m_InstsByRole.ContainsKey(roleId))
            {
                m_InstsByRole[roleId] = new List<JsonObject>();
            }
            return m_InstsByRole[roleId];
        }
    }
}
