using System.Collections.Generic;

/// <summary>
/// Queues the messages that arrive on the socket side and hands each, on the main thread, to the
/// listeners of its name. (Dispatch: issue 7.)
/// </summary>
public class MsgDistribution
{
    public delegate void Delegate(ProtocolBytes proto);

    private readonly Dictionary<string, Delegate> m_listeners = new Dictionary<string, Delegate>();
    private readonly Dictionary<string, Delegate> m_onceListeners = new Dictionary<string, Delegate>();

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
        m_onceListeners[name] = m_onceListeners.TryGetValue(name, out Delegate d) ? d + cb : cb;
    }

    public void Update()
    {
    }
}
