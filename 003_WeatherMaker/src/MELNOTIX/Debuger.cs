using System;
using System.IO;
using System.Text;

namespace MELNOTIX
{
    /// <summary>
    /// Where Debuger writes on screen.
    /// </summary>
    public interface IDebugerConsole
    {
        void Log(string msg);
        void LogWarning(string msg);
        void LogError(string msg);
    }

    /// <summary>
    /// Writes through the engine's Debug log.
    /// </summary>
    public class UnityDebugerConsole : IDebugerConsole
    {
        public void Log(string msg) { UnityEngine.Debug.Log(msg); }
        public void LogWarning(string msg) { UnityEngine.Debug.LogWarning(msg); }
        public void LogError(string msg) { UnityEngine.Debug.LogError(msg); }
    }

    /// <summary>
    /// The framework's log: lines go to the console when EnableLog is on, and are also appended to
    /// a dated file under the folder given to Init when EnableSave is on.
    /// </summary>
    public static class Debuger
    {
        public static bool EnableLog = false;
        public static bool EnableSave = false;
        public static string LogFileDir = "";
        public static string LogFileName = "";
        private static IDebugerConsole m_console;
        private static readonly object m_lock = new object();

        public static void Init(string logFileDir, IDebugerConsole console)
        {
            LogFileDir = logFileDir;
            m_console = console;
            LogFileName = "Debuger_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".log";
        }

        public static void Log(string format, params object[] args)
        {
            Write("[I]", args.Length > 0 ? string.Format(format, args) : format, m_console == null ? null : (Action<string>)m_console.Log);
        }

        public static void LogWarning(string format, params object[] args)
        {
            Write("[W]", args.Length > 0 ? string.Format(format, args) : format, m_console == null ? null : (Action<string>)m_console.LogWarning);
        }

        public static void LogError(string format, params object[] args)
        {
            Write("[E]", args.Length > 0 ? string.Format(format, args) : format, m_console == null ? null : (Action<string>)m_console.LogError);
        }

        private static void Write(string tag, string msg, Action<string> show)
        {
            if (!EnableLog)
            {
                return;
            }
            string line = DateTime.Now.ToString("HH:mm:ss.fff") + " " + tag + " " + msg;
            if (show != null)
            {
                show(line);
            }
            if (EnableSave && LogFileDir != "")
            {
                lock (m_lock)
                {
                    Directory.CreateDirectory(LogFileDir);
                    File.AppendAllText(Path.Combine(LogFileDir, LogFileName), line + "\n", Encoding.UTF8);
                }
            }
        }
    }
}
