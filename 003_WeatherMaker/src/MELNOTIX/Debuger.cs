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
    }

    /// <summary>
    /// Writes through the engine's Debug log.
    /// </summary>
    public class UnityDebugerConsole : IDebugerConsole
    {
        public void Log(string msg) { UnityEngine.Debug.Log(msg); }
    }

    /// <summary>
    /// The framework's log: lines go to the console when EnableLog is on, and are also appended to
    /// a dated file under the folder given to Init when EnableSave is on.
    /// </summary>
    public static class Debuger
    {
        public static bool EnableLog = false;
        public static bool EnableSave = false;
        private static string m_logFileDir = "";
        private static string m_logFileName = "";
        private static IDebugerConsole m_console;
        private static readonly object m_lock = new object();

        public static void Init(string logFileDir, IDebugerConsole console)
        {
            m_logFileDir = logFileDir;
            m_console = console;
            m_logFileName = "Debuger_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".log";
        }

        public static void Log(string format, params object[] args)
        {
            if (!EnableLog)
            {
                return;
            }
            string line = DateTime.Now.ToString("HH:mm:ss.fff") + " [I] " + (args.Length > 0 ? string.Format(format, args) : format);
            if (m_console != null)
            {
                m_console.Log(line);
            }
            if (EnableSave && m_logFileDir != "")
            {
                lock (m_lock)
                {
                    Directory.CreateDirectory(m_logFileDir);
                    File.AppendAllText(Path.Combine(m_logFileDir, m_logFileName), line + "\n", Encoding.UTF8);
                }
            }
        }
    }
}
