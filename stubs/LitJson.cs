// Stand-in for LitJson (JsonData, JsonMapper), which no package registry here serves.
// Only the members the project calls; the parsing is handed to System.Text.Json.Nodes.
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace LitJson
{
    public class JsonData : IEnumerable
    {
        internal JsonNode Node;

        public JsonData()
        {
            Node = new JsonObject();
        }

        internal JsonData(JsonNode node)
        {
            Node = node;
        }

        public JsonData this[string key]
        {
            get
            {
                if (!ContainsKey(key))
                {
                    throw new KeyNotFoundException("JsonData has no key: " + key);
                }

                return new JsonData(Node[key]);
            }
        }

        public bool ContainsKey(string key)
        {
            return Node is JsonObject jsonObject && jsonObject.ContainsKey(key);
        }

        public bool IsArray
        {
            get { return Node is JsonArray; }
        }

        public int AsInt
        {
            get { return Node.GetValue<int>(); }
        }

        public string AsString
        {
            get { return Node.GetValue<string>(); }
        }

        public bool AsBool
        {
            get { return Node.GetValue<bool>(); }
        }

        public IEnumerator GetEnumerator()
        {
            foreach (JsonNode item in (JsonArray)Node)
            {
                yield return new JsonData(item);
            }
        }

        // A string gives its text without quotes, a number its digits, an object or array its JSON text.
        public override string ToString()
        {
            if (Node == null)
            {
                return string.Empty;
            }

            if (Node is JsonValue jsonValue && jsonValue.TryGetValue(out string text))
            {
                return text;
            }

            return Node.ToJsonString();
        }
    }

    public static class JsonMapper
    {
        public static JsonData ToObject(string json)
        {
            return new JsonData(JsonNode.Parse(json));
        }

        // Fills the public fields of T from the JSON text.
        public static T ToObject<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true });
        }
    }
}
