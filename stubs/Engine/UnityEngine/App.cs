// Stand-in for the engine's application services: Debug, Application, PlayerPrefs, scenes, Input, Screen, attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public enum LogType { Error = 0, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        static readonly object gate = new object();
        /// <summary>False: this player stands in for a release build.</summary>
        public static bool isDebugBuild;
        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogException(Exception e) => Write(LogType.Exception, e.GetType().Name + ": " + e.Message, e.StackTrace);
        /// <summary>
        /// Writes a log line instead of drawing, where Unity draws the ray as a line in the Scene
        /// view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f) => Write(LogType.Log, "DrawRay " + start + " " + dir + " " + color + " " + duration);

        static void Write(LogType type, object message, string stack = null)
        {
            string text = message?.ToString() ?? "Null";
            lock (gate) Console.Out.WriteLine("[" + type + "] " + text);
            // Only errors carry the trace: building one for every line slows a busy log.
            Application.Raise(text, stack ?? (type == LogType.Log || type == LogType.Warning ? "" : Environment.StackTrace), type);
        }
    }

    public enum RuntimePlatform { LinuxPlayer = 13, Android = 11 }
    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork = 2 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        static LogCallback registered;
        public static event LogCallback logMessageReceived;
        public static string persistentDataPath { get; private set; }
        public static string dataPath { get; private set; }
        public static string streamingAssetsPath => dataPath + "/StreamingAssets";
        /// <summary>Set by the host (player or test).</summary>
        public static string version { get; set; } = "0.0.1";
        public static string identifier { get; set; } = "com.example.battlef";
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>Every url that OpenURL was asked to open, in order.</summary>
        public static readonly List<string> OpenedUrls = new List<string>();

        internal static void Reset(string persistent, string data)
        {
            persistentDataPath = (persistent ?? Path.Combine(Path.GetTempPath(), "game-persistent")).TrimEnd('/');
            dataPath = (data ?? "003_WeatherMaker").TrimEnd('/');
            Directory.CreateDirectory(persistentDataPath);
            registered = null;
            logMessageReceived = null;
            internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            platform = RuntimePlatform.LinuxPlayer;
            OpenedUrls.Clear();
        }

        public static void RegisterLogCallback(LogCallback handler) => registered = handler;
        internal static void Raise(string text, string stack, LogType type)
        {
            registered?.Invoke(text, stack, type);
            logMessageReceived?.Invoke(text, stack, type);
        }

        /// <summary>Sends OnApplicationQuit to every running behaviour, then ends the player's loop.</summary>
        public static void Quit()
        {
            if (Host.QuitRequested) return;
            Debug.Log("Application.Quit");
            foreach (GameObject go in GameObject.All.ToList())
                foreach (Component c in go.components.ToList())
                    if (c is Behaviour b && b.running) Host.Call(b, "OnApplicationQuit");
            Host.QuitRequested = true;
        }
        public static void OpenURL(string url)
        {
            // Only recorded and logged in this stub; Unity hands the url to the system to open.
            OpenedUrls.Add(url);
            Debug.Log("OpenURL " + url);
        }
    }

    /// <summary>Key-value settings kept in a JSON file in persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> values = new Dictionary<string, JsonElement>();
        static string File => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        internal static void Reset()
        {
            values = System.IO.File.Exists(File)
                ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(System.IO.File.ReadAllText(File))
                : new Dictionary<string, JsonElement>();
        }
        /// <summary>
        /// Every Set writes the whole file at once, where Unity holds changes in memory until Save
        /// or quit.
        /// </summary>
        static void Set(string key, object v) { values[key] = JsonSerializer.SerializeToElement(v); Save(); }
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);
        public static int GetInt(string key, int defaultValue = 0) =>
            values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out int i) ? i : defaultValue;
        public static string GetString(string key, string defaultValue = "") =>
            values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;
        public static void Save() => System.IO.File.WriteAllText(File, JsonSerializer.Serialize(values));
    }

    public enum KeyCode { Escape = 27 }
    public enum TouchPhase { Began, Moved }
    public struct Touch
    {
        public Vector2 position, deltaPosition;
        public TouchPhase phase;
    }

    /// <summary>Input as the host feeds it for the next frame: a press is down in that one frame.</summary>
    public static class Input
    {
        static readonly Dictionary<KeyCode, int> keysDown = new Dictionary<KeyCode, int>();
        static readonly Dictionary<int, int> buttonsDown = new Dictionary<int, int>();
        public static Vector3 mousePosition { get; set; }
        public static Touch[] touches { get; set; } = new Touch[0];
        public static int touchCount => touches.Length;
        public static Touch GetTouch(int index) => touches[index];
        public static bool GetKeyDown(KeyCode key) => keysDown.TryGetValue(key, out int frame) && frame == Time.frameCount;
        public static bool GetMouseButtonDown(int button) => buttonsDown.TryGetValue(button, out int frame) && frame == Time.frameCount;
        /// <summary>Presses a key for the next frame.</summary>
        public static void PressKey(KeyCode key) => keysDown[key] = Time.frameCount + 1;
        /// <summary>Clicks a mouse button at a screen point for the next frame.</summary>
        public static void Click(int button, Vector3 at) { mousePosition = at; buttonsDown[button] = Time.frameCount + 1; }
        internal static void Reset() { keysDown.Clear(); buttonsDown.Clear(); touches = new Touch[0]; mousePosition = Vector3.zero; }
    }

    public static class Screen
    {
        /// <summary>
        /// Settable, with a fixed start size in this stub; in Unity both are read-only and give the
        /// current screen or window size in pixels.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute { public readonly Type type; public RequireComponent(Type type) { this.type = type; } }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public Scene(string name) { this.name = name; }
        public string name { get; }
    }
    public enum LoadSceneMode { Single }

    /// <summary>Scenes are only names here: loading one destroys the root objects that DontDestroyOnLoad did not keep.</summary>
    public static class SceneManager
    {
        static string active = "";
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        internal static void Reset() { active = ""; sceneLoaded = null; }
        public static Scene GetActiveScene() => new Scene(active);
        public static void LoadScene(string sceneName)
        {
            Debug.Log("LoadScene " + sceneName);
            // Loads at once: roots are destroyed and sceneLoaded fires inside this call, while
            // Unity finishes a LoadScene on the next frame.
            foreach (GameObject go in GameObject.All.ToList())
                if (go.transform.parent == null && !go.persistent) go.DestroyNow();
            active = sceneName;
            sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single);
        }
    }
}
