// Stand-in for the engine's built-in components and assets: audio, animation, video, particles, camera, renderers, 2D physics, JSON, Android bridge.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>Blank placeholder assets: only their length (where they have one) matters here.</summary>
    public class AudioClip : Object { public float length; }
    public class AnimationClip : Object { public float length; }
    public class RuntimeAnimatorController : Object { }
    /// <summary>
    /// Find here returns a new shader for any non-empty name, while Unity's Shader.Find returns
    /// null when no shader of that name exists.
    /// </summary>
    public class Shader : Object
    {
        /// <summary>Every built-in shader name is known to the engine, so a lookup by name answers one of that name.</summary>
        public static Shader Find(string name) => string.IsNullOrEmpty(name) ? null : new Shader { name = name };
    }
    public class Material : Object { public Shader shader; }
    public class Texture : Object { public int width = 1, height = 1; }
    public class Texture2D : Texture { }
    public class RenderTexture : Texture { }
    public class Sprite : Object { }

    /// <summary>Plays its clip for the clip's length (or forever when looping); one-shots end after theirs.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        float startedAt = -1f;
        bool paused;
        readonly List<float> oneShotEnds = new List<float>();
        float Now => Time.unscaledTime;
        public bool isPlaying =>
            (startedAt >= 0f && !paused && clip != null && (loop || Now - startedAt < clip.length)) || oneShotEnds.Any(e => e > Now);
        public void Play()
        {
            if (paused) { startedAt = Now - pausedAt; paused = false; return; }
            startedAt = Now;
        }
        float pausedAt;
        public void Pause() { if (startedAt >= 0f && !paused) { pausedAt = Now - startedAt; paused = true; } }
        public void PlayOneShot(AudioClip c) { if (c != null) oneShotEnds.Add(Now + c.length); }
    }

    /// <summary>Plays the states its asset lists, one after the other, the last one held:
    /// states="Play:0.5;End:0.3"; layers are separated by '|'.</summary>
    public class Animator : Behaviour
    {
        public string states = "";
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        float elapsed;
        (string name, float length)[][] Layers => states.Split('|').Select(l => l.Split(';', StringSplitOptions.RemoveEmptyEntries)
            .Select(s => { var p = s.Split(':'); return (p[0], p.Length > 1 ? float.Parse(p[1], System.Globalization.CultureInfo.InvariantCulture) : 1f); }).ToArray()).ToArray();
        void OnEnable() => elapsed = 0f;
        void Update() => elapsed += Time.deltaTime;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            var layer = Layers[layerIndex];
            float t = elapsed;
            for (int i = 0; i < layer.Length; i++)
            {
                if (i == layer.Length - 1 || t < layer[i].length) return new AnimatorStateInfo(layer[i].name, layer[i].length <= 0 ? 1f : t / layer[i].length);
                t -= layer[i].length;
            }
            return new AnimatorStateInfo("", 0f);
        }
        /// <summary>
        /// The value is only stored: no state in this stub ever reads it, unlike Unity, where
        /// animator parameters drive transitions between states.
        /// </summary>
        public void SetBool(string name, bool value) => bools[name] = value;
    }
    public struct AnimatorStateInfo
    {
        readonly string state;
        public AnimatorStateInfo(string state, float normalizedTime) { this.state = state; this.normalizedTime = normalizedTime; }
        public float normalizedTime { get; }
        public bool IsName(string name) => state == name;
    }

    /// <summary>Particles are only counted. The host reports collisions with Collide, which calls OnParticleCollision on the system's object.</summary>
    public class ParticleSystem : Component
    {
        public float rateMin, rateMax;
        public int particleCount { get; private set; }
        readonly List<ParticleCollisionEvent> collisions = new List<ParticleCollisionEvent>();
        public EmissionModule emission => new EmissionModule(this);
        public void Emit(int count) => particleCount += count;
        public int GetCollisionEvents(GameObject go, List<ParticleCollisionEvent> events)
        {
            events.Clear();
            events.AddRange(collisions.Where(c => c.colliderComponent == go));
            return events.Count;
        }
        /// <summary>Host side: particles of this system hit <paramref name="other"/> at the given points.</summary>
        public void Collide(GameObject other, params Vector3[] points)
        {
            collisions.Clear();
            collisions.AddRange(points.Select(p => new ParticleCollisionEvent(p, other)));
            foreach (var b in gameObject.GetComponents<MonoBehaviour>()) Host.Call(b, "OnParticleCollision", other);
        }
        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxCurve rate => new MinMaxCurve { constantMin = ps.rateMin, constantMax = ps.rateMax };
        }
        public struct MinMaxCurve { public float constantMin, constantMax; }
    }
    public struct ParticleCollisionEvent
    {
        internal ParticleCollisionEvent(Vector3 at, GameObject with) { intersection = at; colliderComponent = with; }
        public Vector3 intersection { get; }
        public Object colliderComponent { get; }
    }

    /// <summary>An orthographic camera: screen points map to world points around the camera's position.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.gameObject.tag == "MainCamera");
        /// <summary>
        /// This mapping always treats the camera as orthographic and ignores its rotation, while
        /// Unity's ScreenToWorldPoint and WorldToScreenPoint use the camera's projection and its
        /// full transform.
        /// </summary>
        float Scale => 2f * orthographicSize / Screen.height;
        public Vector3 ScreenToWorldPoint(Vector3 p) =>
            new Vector3(transform.position.x + (p.x - Screen.width / 2f) * Scale, transform.position.y + (p.y - Screen.height / 2f) * Scale, transform.position.z + p.z);
        public Vector3 WorldToScreenPoint(Vector3 p) =>
            new Vector3((p.x - transform.position.x) / Scale + Screen.width / 2f, (p.y - transform.position.y) / Scale + Screen.height / 2f, p.z - transform.position.z);
    }

    public class Renderer : Component
    {
        public int sortingOrder;
    }
    public class MeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer { public Sprite sprite; }
    public class SpriteMask : Renderer { public int frontSortingLayerID; }

    /// <summary>A box around its object's position.</summary>
    public class Collider2D : Behaviour
    {
        public Vector2 size = Vector2.one;
        /// <summary>
        /// Only the object's position and the size are used here, so scale, rotation and the
        /// collider offset have no effect, unlike Unity, which applies all of them to a box
        /// collider.
        /// </summary>
        public bool OverlapPoint(Vector2 p)
        {
            Vector3 c = transform.position;
            return Math.Abs(p.x - c.x) <= size.x / 2 && Math.Abs(p.y - c.y) <= size.y / 2;
        }
    }
    public class BoxCollider2D : Collider2D { }
    public struct Ray2D
    {
        public Ray2D(Vector2 origin, Vector2 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector2 origin { get; set; }
        public Vector2 direction { get; set; }
    }
    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }
    public static class Physics2D
    {
        /// <summary>Steps along the ray (a zero direction tests the origin only) and answers the first enabled collider on the mask's layers.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = -5)
        {
            var colliders = Object.FindObjectsOfType<Collider2D>().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0).ToList();
            float reach = direction == Vector2.zero ? 0f : Math.Min(distance, 1000f);
            // This stub samples points every 0.05 units, up to at most 1000, so a collider thinner
            // than a step can be missed, and the hit holds only the collider; Unity computes the
            // intersection exactly and also reports point, normal and distance.
            for (float d = 0f; d <= reach; d += 0.05f)
            {
                Vector2 p = origin + direction.normalized * d;
                Collider2D hit = colliders.FirstOrDefault(c => c.OverlapPoint(p));
                if (hit != null) return new RaycastHit2D { collider = hit };
            }
            return default;
        }
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    public static class GUILayout
    {
        /// <summary>
        /// These draw nothing, and BeginScrollView returns the scroll position it was given, while
        /// Unity's versions lay out and draw controls during OnGUI.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scroll) => scroll;
        public static void Label(string text) { }
        public static void EndScrollView() { }
    }

    /// <summary>There is no Android device here: a static field answers an object standing for it, and every call on it is logged and recorded, answering null.</summary>
    public class AndroidJavaObject : IDisposable
    {
        /// <summary>Each call made: "Class.field.Method(arg, ...)".</summary>
        public static readonly List<string> Calls = new List<string>();
        protected readonly string javaName;
        public AndroidJavaObject(string name, params object[] args) { javaName = name; }
        public void Call(string method, params object[] args) => Record(method, args);
        public T Call<T>(string method, params object[] args) { Record(method, args); return default; }
        public T GetStatic<T>(string field)
        {
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(javaName + "." + field);
            Record("get " + field, new object[0]);
            return default;
        }
        void Record(string method, object[] args)
        {
            string call = javaName + "." + method + "(" + string.Join(", ", args) + ")";
            lock (Calls) Calls.Add(call);
            Debug.Log("AndroidJava " + call);
        }
        public void Dispose() { }
    }
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}

namespace UnityEngine.Video
{
    public class VideoClip : Object { public float length; }

    /// <summary>Plays its clip for the clip's length, then raises loopPointReached; playing with no clip raises errorReceived.</summary>
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);
        public event EventHandler loopPointReached;
        public event ErrorEventHandler errorReceived;
        public VideoClip clip;
        public bool isLooping;
        public RenderTexture targetTexture = new RenderTexture();
        float elapsed = -1f;
        public bool isPlaying => elapsed >= 0f;
        public void Play()
        {
            if (clip == null) { errorReceived?.Invoke(this, "No video clip to play"); return; }
            elapsed = 0f;
        }
        public void Stop() => elapsed = -1f;
        void Update()
        {
            if (elapsed < 0f) return;
            elapsed += Time.deltaTime;
            if (elapsed >= clip.length)
            {
                elapsed = isLooping ? 0f : -1f;
                loopPointReached?.Invoke(this);
            }
        }
    }
}
