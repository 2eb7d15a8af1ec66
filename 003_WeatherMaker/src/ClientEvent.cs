/*
 * Publishes string-keyed messages to listeners kept in one static dictionary of multicast
 * delegates. Any code can subscribe with AddListener and broadcast with SendMsg. Handlers run
 * synchronously, in the order they were added, on the sender's thread.
 */
using System.Collections.Generic;
using UnityEngine;
using XLua;

    [Hotfix]
    public class ClientEvent
    {
        public delegate void DelMsgHandler(Msg msg);

        private static Dictionary<string, DelMsgHandler> mDicMsgs = new Dictionary<string, DelMsgHandler>();

        public static void AddListener(string msgType, DelMsgHandler handler)
        {
            if (null == mDicMsgs)
            {
                mDicMsgs = new Dictionary<string, DelMsgHandler>();
            }
            
            // 消息队列没有维护某种消息类型的情况
            if (!mDicMsgs.ContainsKey(msgType))
            {
                // Seeding the key with null lets the next += work, because combining null with a
                // handler yields just that handler. Adding the same handler twice makes it fire
                // twice per message.
                mDicMsgs.Add(msgType, null);
            }
            mDicMsgs[msgType] += handler;
        }

        /// <summary>
        /// 移除消息监听
        /// </summary>
        /// <param name="msgType"></param>
        /// <param name="handler"></param>
        public static void RemoveListener(string msgType, DelMsgHandler handler)
        {
            if (null != mDicMsgs && mDicMsgs.ContainsKey(msgType))
            {
                // Removing the last handler leaves the key mapped to null instead of deleting it,
                // which is why SendMsg checks for null before invoking.
                mDicMsgs[msgType] -= handler;
            }
        }

        /// <summary>
        /// 清空所有监听，重新进入游戏的时候使用
        /// </summary>
        public static void ClearAllListeners()
        {
            if (null != mDicMsgs)
            {
                mDicMsgs.Clear();
            }
        }

        public static void SendMsg(string msgType, Msg msg)
        {
            if (null != mDicMsgs)
            {
                DelMsgHandler handler = null;
                if (mDicMsgs.TryGetValue(msgType, out handler))
                {
                    if (null != handler)
                    {
                        handler(msg);
                    }
                }
            }
        }
    }
