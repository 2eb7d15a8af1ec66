using System.Collections.Generic;

/// <summary>
/// Queues the messages that arrive on the socket side and hands each, on the main thread, to the
/// listeners of its name; a once-listener takes one reply of its name, in the order they were added.
/// </summary>
public class MsgDistribution
{
    public delegate void Delegate(ProtocolBytes proto);

    private readonly Dictionary<string, Delegate> m_listeners = new Dictionary<string, Delegate>();
    private readonly Dictionary<string, Queue<Delegate>> m_onceListeners = new Dictionary<string, Queue<Delegate>>();
    private readonly Queue<ProtocolBytes> m_msgs = new Queue<ProtocolBytes>();

    public void AddListener(string name, Delegate cb)
    {
        m_listeners[name] = m_listeners.TryGetValue(name, out Delegate d) ? d + cb : cb;
    }

    public void DelListenter(string name, Delegate cb)
    {
        if (m_listeners.TryGetValue(name, out Delegate d))
        {
            d -= cb;
            if (d == null) m_listeners.Remove(name); else m_listeners[name] = d;
        }
    }

    public void AddOnceListener(string name, Delegate cb)
    {
        if (!m_onceListeners.TryGetValue(name, out Queue<Delegate> q))
        {
            m_onceListeners[name] = q = new Queue<Delegate>();
        }
        q.Enqueue(cb);
    }

    /// <summary>
    /// 收到的消息入队 (套接字线程)
    /// </summary>
    public void AddMsg(ProtocolBytes proto)
    {
        lock (m_msgs)
        {
            m_msgs.Enqueue(proto);
        }
    }

    /// <summary>
    /// 主线程: 分发队列里的每条消息
    /// </summary>
    public void Update()
    {
        while (true)
        {
            ProtocolBytes proto;
            lock (m_msgs)
            {
                if (!m_msgs.TryDequeue(out proto)) return;
            }
            string name = proto.GetName();
            SystemHelp._Instance.DebugNetMessage("收到协议 {0}", name);
            SystemHelp._Instance.DebugNetMessageLength("协议 {0} 长度 {1}", name, proto.bytes.Length);
            if (m_listeners.TryGetValue(name, out Delegate d))
            {
                d(proto);
            }
            if (m_onceListeners.TryGetValue(name, out Queue<Delegate> q) && q.TryDequeue(out Delegate once))
            {
                once(proto);
            }
        }
    }
}
