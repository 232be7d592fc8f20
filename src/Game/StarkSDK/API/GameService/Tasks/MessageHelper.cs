/*
 * Keeps a static map from message names to combined delegates. AddListener chains a handler onto a
 * name, RemoveListener unchains it, and BroadcastMsg calls every handler chained for that name
 * with one value.
 */
using System;
using System.Collections.Generic;

namespace AlroNo
{
    //按名字收发消息, 任务事件(TaskEvent)的名字由此监听
    public static class MessageHelper
    {
        private static Dictionary<string, Action<object>> m_Listeners = new Dictionary<string, Action<object>>();

        public static void AddListener(string pMsgName, Action<object> pListener)
        {
            Action<object> listeners;
            m_Listeners.TryGetValue(pMsgName, out listeners);
            // A missing name gives null, and null plus a handler is just that handler; adding the
            // same handler twice makes it run twice.
            m_Listeners[pMsgName] = listeners + pListener;
        }

        public static void RemoveListener(string pMsgName, Action<object> pListener)
        {
            Action<object> listeners;
            if (m_Listeners.TryGetValue(pMsgName, out listeners))
            {
                m_Listeners[pMsgName] = listeners - pListener;
            }
        }

        public static void BroadcastMsg(string pMsgName, object pValue)
        {
            Action<object> listeners;
            // Removing the last handler leaves the name mapped to null, which this check skips.
            if (m_Listeners.TryGetValue(pMsgName, out listeners) && listeners != null)
            {
                listeners(pValue);
            }
        }
    }
}
