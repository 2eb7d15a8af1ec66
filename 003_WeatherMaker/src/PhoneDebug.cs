/*
 * While enabled, it gathers every Unity log message into one string. It draws that string in an
 * on-screen scroll view only while Log is true.
 */
using UnityEngine;

public class PhoneDebug : MonoBehaviour
{
   
    string m_logs;
    public bool Log = false;
    Vector2 m_scroll;

    void OnEnable()
    {
        Application.RegisterLogCallback(HandleLog);
    }

    void OnDisable()
    {
        Application.RegisterLogCallback(null);
    }

    void HandleLog(string logString, string stackTrace, LogType type)
    {
        // Only the message text is kept. The stack trace and log type are dropped.
        m_logs += logString + "\n";
    }

    void OnGUI()
    {
        if (!Log)
            return;
        m_scroll = GUILayout.BeginScrollView(m_scroll);
        GUILayout.Label(m_logs);
        GUILayout.EndScrollView();
    }
}
