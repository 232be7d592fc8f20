// Stand-in for the net client SDK: the INDGameClient interface, GameClientCacheMgr that holds
// the program's clients by key, and InProcessGameClient, a client that sends each request as
// JSON text to the stand-in TaskServer in this process and delivers pushes published to it.
using System;
using System.Collections.Generic;
using GameNetClient;
using GameServer;
using HTTPModule;
using LitJson;

namespace GameNetClient
{
    public interface INDGameClient
    {
        void SendRequest<T>(HttpMsgRequest request, Action<T> handler) where T : MsgBaseResponse, new();

        void Subscribe<T>(Action<T> handler, string route) where T : MsgBaseResponse, new();

        void UnSubscribe<T>(Action<T> handler, string route) where T : MsgBaseResponse, new();
    }

    public class InProcessGameClient : INDGameClient
    {
        private readonly TaskServer m_Server;
        private readonly Dictionary<string, List<KeyValuePair<Delegate, Action<JsonData>>>> m_Subscribers = new Dictionary<string, List<KeyValuePair<Delegate, Action<JsonData>>>>();

        public InProcessGameClient(TaskServer server)
        {
            m_Server = server;
        }

        public void SendRequest<T>(HttpMsgRequest request, Action<T> handler) where T : MsgBaseResponse, new()
        {
            JsonData json = new JsonData();
            request.Serialize(json);
            string answer = m_Server.Handle(request.route, json.ToString());
            T response = new T();
            response.DeSerialize(JsonMapper.ToObject(answer));
            handler(response);
        }

        public void Subscribe<T>(Action<T> handler, string route) where T : MsgBaseResponse, new()
        {
            if (!m_Subscribers.ContainsKey(route))
            {
                m_Subscribers[route] = new List<KeyValuePair<Delegate, Action<JsonData>>>();
            }

            m_Subscribers[route].Add(new KeyValuePair<Delegate, Action<JsonData>>(handler, delegate (JsonData json)
            {
                T push = new T();
                push.DeSerialize(json);
                handler(push);
            }));
        }

        public void UnSubscribe<T>(Action<T> handler, string route) where T : MsgBaseResponse, new()
        {
            if (m_Subscribers.ContainsKey(route))
            {
                m_Subscribers[route].RemoveAll(p => p.Key.Equals(handler));
            }
        }

        // Delivers a push (JSON text) to the subscribers of the route; gives how many got it.
        public int Publish(string route, string json)
        {
            if (!m_Subscribers.ContainsKey(route))
            {
                return 0;
            }

            List<KeyValuePair<Delegate, Action<JsonData>>> subscribers = new List<KeyValuePair<Delegate, Action<JsonData>>>(m_Subscribers[route]);
            foreach (KeyValuePair<Delegate, Action<JsonData>> subscriber in subscribers)
            {
                subscriber.Value(JsonMapper.ToObject(json));
            }
            return subscribers.Count;
        }
    }
}

namespace HTTPClient
{
    public class GameClientCacheMgr
    {
        private static readonly GameClientCacheMgr s_Instance = new GameClientCacheMgr();
        private readonly Dictionary<string, INDGameClient> m_Clients = new Dictionary<string, INDGameClient>();

        public static GameClientCacheMgr GetInstance()
        {
            return s_Instance;
        }

        public void AddCacheClient(string key, INDGameClient client)
        {
            m_Clients[key] = client;
        }

        public INDGameClient GetCacheClient(string key)
        {
            INDGameClient client;
            m_Clients.TryGetValue(key, out client);
            return client;
        }
    }
}
