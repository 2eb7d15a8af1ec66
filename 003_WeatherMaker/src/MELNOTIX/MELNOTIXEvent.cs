using System;
using System.Collections.Generic;

namespace MELNOTIX
{
    /// <summary>
    /// A list of parameterless listeners, invoked in the order they were added.
    /// </summary>
    public class MELNOTIXEvent
    {
        private readonly List<Action> m_listeners = new List<Action>();

        public void AddListener(Action listener)
        {
            m_listeners.Add(listener);
        }

        public void RemoveListener(Action listener)
        {
            m_listeners.Remove(listener);
        }

        public void Invoke()
        {
            // A copy, so a listener may add or remove listeners while the event runs.
            foreach (Action listener in m_listeners.ToArray())
            {
                listener();
            }
        }
    }

    /// <summary>
    /// Times the framework keeps for the whole run.
    /// </summary>
    public static class MELNOTIXTime
    {
        public static DateTime DateTimeAppStart = DateTime.Now;
    }
}
