// Stand-in for the net client SDK's HTTPModule: the message base classes and the JsonHelper
// that the request, response and push classes use to read and write their keys.
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;
using LitJson;

namespace HTTPModule
{
    public enum HTTPMethods
    {
        Post,
    }

    public abstract class MsgBase
    {
        public abstract void Serialize(JsonData json);

        public abstract void DeSerialize(JsonData json);
    }

    public abstract class MsgBaseResponse : MsgBase
    {
        public string route;
    }

    public abstract class HttpMsgRequest : MsgBase
    {
        public string route;
        public HTTPMethods method;
    }

    public abstract class HttpMsgResponse : MsgBaseResponse
    {
    }

    // A missing key (or a null value) reads as the type's default: null for a list or class.
    public static class JsonHelper
    {
        public static T ReadBaseType<T>(JsonData json, string key)
        {
            JsonNode node = Find(json, key);
            return node == null ? default(T) : node.Deserialize<T>();
        }

        public static void WriteBaseType<T>(JsonData json, string key, T value)
        {
            json.Node[key] = JsonSerializer.SerializeToNode(value);
        }

        public static List<T> ReadArrayBaseType<T>(JsonData json, string key)
        {
            return ReadBaseType<List<T>>(json, key);
        }

        public static void WriteArrayBaseType<T>(JsonData json, string key, List<T> value)
        {
            WriteBaseType(json, key, value);
        }

        public static T ReadClass<T>(JsonData json, string key) where T : MsgBase, new()
        {
            JsonNode node = Find(json, key);
            return node == null ? null : ReadMsg<T>(node);
        }

        public static void WriteClass<T>(JsonData json, string key, T value) where T : MsgBase
        {
            json.Node[key] = value == null ? null : WriteMsg(value);
        }

        public static List<T> ReadArrayClass<T>(JsonData json, string key) where T : MsgBase, new()
        {
            JsonNode node = Find(json, key);
            if (node == null)
            {
                return null;
            }

            List<T> list = new List<T>();
            foreach (JsonNode item in (JsonArray)node)
            {
                list.Add(ReadMsg<T>(item));
            }
            return list;
        }

        public static void WriteArrayClass<T>(JsonData json, string key, List<T> value) where T : MsgBase
        {
            if (value == null)
            {
                json.Node[key] = null;
                return;
            }

            JsonArray array = new JsonArray();
            foreach (T item in value)
            {
                array.Add(WriteMsg(item));
            }
            json.Node[key] = array;
        }

        private static JsonNode Find(JsonData json, string key)
        {
            return json.ContainsKey(key) ? json.Node[key] : null;
        }

        private static T ReadMsg<T>(JsonNode node) where T : MsgBase, new()
        {
            T msg = new T();
            msg.DeSerialize(new JsonData(node));
            return msg;
        }

        private static JsonNode WriteMsg(MsgBase msg)
        {
            JsonData json = new JsonData();
            msg.Serialize(json);
            return json.Node;
        }
    }
}
