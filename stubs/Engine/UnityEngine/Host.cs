// Stand-in for the engine's player loop: runs behaviours frame by frame, coroutines, timed destroys. Host API for the player and tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>The host's side of the engine: the player (stubs/UnityPlayer) and the tests set paths and step frames here.</summary>
    public static class Host
    {
        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<(Object obj, float at)> destroys = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly Queue<Action> mainThread = new Queue<Action>();
        /// <summary>Set by Application.Quit; the player's loop ends on it.</summary>
        public static bool QuitRequested { get; internal set; }
        public static event Action BeforeReset;

        /// <summary>Clears every object, scene and setting, as a fresh start of the player would.</summary>
        public static void Reset(string persistentDataPath = null, string dataPath = null)
        {
            BeforeReset?.Invoke();
            foreach (GameObject go in GameObject.All.ToList()) go.DestroyNow();
            GameObject.All.Clear();
            behaviours.Clear();
            destroys.Clear();
            lock (mainThread) mainThread.Clear();
            Time.Reset();
            Input.Reset();
            Application.Reset(persistentDataPath, dataPath);
            PlayerPrefs.Reset();
            SceneManager.Reset();
            AssetBundle.Reset();
            QuitRequested = false;
        }

        internal static void Register(Behaviour b) { if (!behaviours.Contains(b)) behaviours.Add(b); }
        internal static void Unregister(Behaviour b) => behaviours.Remove(b);
        internal static void ScheduleDestroy(Object obj, float at) => destroys.Add((obj, at));

        /// <summary>Runs an action on the main thread at the next frame (for work finished on other threads).</summary>
        public static void Post(Action a) { lock (mainThread) mainThread.Enqueue(a); }

        /// <summary>Calls a lifecycle method found by name, private or public; an exception is logged, not thrown.</summary>
        public static object Call(Behaviour b, string method, params object[] args)
        {
            MethodInfo m = Find(b.GetType(), method, args.Length);
            if (m == null) return null;
            try { return m.Invoke(b, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return null;
        }
        static MethodInfo Find(Type type, string name, int count)
        {
            lock (methods)
            {
                if (methods.TryGetValue((type, name + count), out MethodInfo m)) return m;
                for (Type t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == count && !x.IsGenericMethod);
                return methods[(type, name + count)] = m;
            }
        }

        /// <summary>Runs one frame: Start for new behaviours, Update, coroutines, FixedUpdate, LateUpdate, then the destroys that are due.</summary>
        public static void Frame(float dt = 1f / 60f)
        {
            Time.Advance(dt);
            List<Action> posted;
            lock (mainThread) { posted = mainThread.ToList(); mainThread.Clear(); }
            foreach (Action a in posted)
            {
                try { a(); } catch (Exception e) { Debug.LogException(e); }
            }
            foreach (Behaviour b in behaviours.ToList())
                if (!b.started && b.running && !b.destroyed) { b.started = true; Call(b, "Start"); }
            Each("Update");
            foreach (Behaviour b in behaviours.ToList())
                if (b is MonoBehaviour mb && b.running)
                    foreach (Coroutine co in mb.coroutines.ToList()) co.Step();
            // FixedUpdate runs exactly once per frame here, after Update; Unity runs it zero or
            // more times per frame on a fixed timestep, before Update.
            Each("FixedUpdate");
            Each("LateUpdate");
            foreach (var d in destroys.ToList())
                if (d.at <= Time.time) { destroys.Remove(d); if (d.obj) d.obj.DestroyNow(); }
        }
        static void Each(string method)
        {
            foreach (Behaviour b in behaviours.ToList())
                if (b.running && b.started && !b.destroyed) Call(b, method);
        }

        /// <summary>Runs frames for the given engine seconds.</summary>
        public static void Run(float seconds, float dt = 1f / 60f)
        {
            float end = Time.unscaledTime + seconds;
            while (Time.unscaledTime < end - 1e-5f && !QuitRequested) Frame(dt);
        }
        /// <summary>Runs frames until the condition holds; false if it did not within the time (real seconds, so threads can finish).</summary>
        public static bool RunUntil(Func<bool> done, float timeoutSeconds = 10f, float dt = 1f / 60f)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!done())
            {
                if (clock.Elapsed.TotalSeconds > timeoutSeconds || QuitRequested) return done();
                Frame(dt);
                System.Threading.Thread.Sleep(1);
            }
            return true;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waitingOn;
        float waitUntil;
        bool stepping;
        public bool isDone { get; private set; }

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }

        internal void Stop() { isDone = true; owner.coroutines.Remove(this); }

        bool Waiting()
        {
            switch (waitingOn)
            {
                case null: return false;
                case WaitForSeconds _: return Time.time < waitUntil;
                case CustomYieldInstruction c: return c.keepWaiting;
                case AsyncOperation op: return !op.isDone;
                case Coroutine co: return !co.isDone;
                default: return false;
            }
        }

        internal void Step()
        {
            if (isDone || stepping || Waiting()) return;
            stepping = true;
            try
            {
                while (stack.Count > 0)
                {
                    IEnumerator top = stack.Peek();
                    bool more;
                    try { more = top.MoveNext(); }
                    catch (Exception e) { Debug.LogException(e); Stop(); return; }
                    if (isDone) return;
                    if (!more) { stack.Pop(); continue; }
                    object y = top.Current;
                    waitingOn = y;
                    if (y is WaitForSeconds w) waitUntil = Time.time + w.seconds;
                    else if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { stack.Push(nested); waitingOn = null; continue; }
                    else if (y is Coroutine || y is AsyncOperation || y is CustomYieldInstruction) { if (Waiting()) return; continue; }
                    return;
                }
                Stop();
            }
            finally { stepping = false; }
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }
    public partial class AsyncOperation : YieldInstruction
    {
        protected internal Func<bool> done = () => true;
        public bool isDone => done();
    }

    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// Here this is the frame-stepped unscaled clock, not real time, while Unity's
        /// realtimeSinceStartup follows the real clock even when frames are slow.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        internal static void Reset() { deltaTime = time = unscaledTime = 0; timeScale = 1f; frameCount = 0; }
        internal static void Advance(float dt)
        {
            unscaledTime += dt;
            deltaTime = dt * timeScale; time += deltaTime;
            frameCount++;
        }
    }
}
