// Stand-in for the engine's object model: Object, GameObject, Component, Behaviour, MonoBehaviour, Transform.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public partial class Object
    {
        static int nextId;
        readonly int id = ++nextId;
        internal bool destroyed;
        public string name { get; set; } = "";

        public int GetInstanceID() => id;
        /// <summary>A destroyed object prints as "null".</summary>
        public override string ToString() => IsDead ? "null" : name + " (" + GetType().Name + ")";

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.IsDead;
        /// <summary>A destroyed object compares equal to null.</summary>
        protected internal virtual bool IsDead => destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => id;

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            Host.ScheduleDestroy(obj, Time.time + t);
        }
        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj)) obj.DestroyNow();
        }
        internal virtual void DestroyNow() { destroyed = true; }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.persistent = true;
        }

        protected virtual Object CloneObject() => (Object)MemberwiseClone();

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T o = Instantiate(original);
            GameObject go = o as GameObject ?? (o as Component)?.gameObject;
            if (go != null) { go.transform.position = position; go.transform.rotation = rotation; }
            return o;
        }
        public static Object Instantiate(Object original)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is Component c) return ((GameObject)Instantiate(c.gameObject)).GetComponent(c.GetType());
            Object copy = original.CloneObject();
            copy.destroyed = false;
            return copy;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (GameObject go in GameObject.All.ToList())
            {
                if (!go.activeInHierarchy) continue;
                if (go is T g) found.Add(g);
                foreach (Component c in go.components) if (c is T t && !(c is Behaviour b && !b.enabled)) found.Add(t);
            }
            return found.ToArray();
        }
    }

    public partial class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool persistent;
        bool activeSelfValue = true;
        /// <summary>Objects loaded from an asset are templates: they live outside every scene and never run.</summary>
        internal bool isAsset;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        internal GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            AddComponent<Transform>();
            if (!asset) All.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => !isAsset && !destroyed && activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            var before = AllBehaviours().Where(b => b.gameObject.activeInHierarchy).ToList();
            activeSelfValue = value;
            var after = AllBehaviours().Where(b => b.gameObject.activeInHierarchy).ToList();
            foreach (var b in before.Except(after)) b.Deactivated();
            foreach (var b in after.Except(before)) b.Activated();
        }
        IEnumerable<Behaviour> AllBehaviours()
        {
            foreach (Component c in components) if (c is Behaviour b) yield return b;
            foreach (Transform child in transform.children.ToList())
                foreach (var b in child.gameObject.AllBehaviours()) yield return b;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
                throw new ArgumentException("AddComponent asking for invalid type " + type);
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.type) == null) AddComponent(r.type);
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            c.name = name;
            components.Add(c);
            if (c is Behaviour b && activeInHierarchy) b.Activated();
            return c;
        }
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        public T[] GetComponents<T>() => components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            if (includeInactive || activeInHierarchy || isAsset) list.AddRange(GetComponents<T>());
            foreach (Transform child in transform.children) list.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive));
            return list.ToArray();
        }

        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                string[] parts = name.Trim('/').Split('/');
                GameObject root = All.FirstOrDefault(g => g.activeInHierarchy && g.transform.parent == null && g.name == parts[0]);
                Transform t = root?.transform.Find(string.Join("/", parts.Skip(1)));
                return parts.Length == 1 ? root : (t != null && t.gameObject.activeInHierarchy ? t.gameObject : null);
            }
            return All.FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            foreach (Transform child in transform.children.ToList()) child.gameObject.DestroyNow();
            bool wasActive = activeInHierarchy;
            foreach (Component c in components.ToList()) c.Destroyed(wasActive);
            destroyed = true;
            transform.SetParent(null);
            All.Remove(this);
        }

        protected override Object CloneObject()
        {
            var copy = new GameObject(name, false) { layer = layer, tag = tag, activeSelfValue = activeSelfValue };
            copy.name = name + "(Clone)";
            CopyInto(copy);
            return copy;
        }
        void CopyInto(GameObject copy)
        {
            Transform t = transform, ct = copy.transform;
            ct.localPosition = t.localPosition; ct.localRotation = t.localRotation; ct.localScale = t.localScale;
            var map = new Dictionary<object, object> { { this, copy }, { t, ct } };
            var pending = new List<(Component from, Component to)>();
            foreach (Component c in components.Skip(1))
            {
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.gameObject = copy; nc.name = copy.name;
                copy.components.Add(nc);
                map[c] = nc;
                pending.Add((c, nc));
            }
            foreach (Transform child in t.children)
            {
                var cc = new GameObject(child.gameObject.name, false) { layer = child.gameObject.layer, tag = child.gameObject.tag, activeSelfValue = child.gameObject.activeSelfValue };
                cc.transform.SetParent(ct, false);
                child.gameObject.CopyInto(cc);
                map[child.gameObject] = cc;
            }
            foreach (var (from, to) in pending) Component.CopyFields(from, to, map);
            // Behaviours of the copy start running once the whole tree is built.
            if (!copy.isAsset && copy.transform.parent == null) foreach (var b in copy.AllBehaviours()) if (b.gameObject.activeInHierarchy) b.Activated();
        }
    }

    public partial class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        protected internal override bool IsDead => destroyed || (gameObject is GameObject g && g.destroyed);

        internal virtual void Destroyed(bool wasActive) { destroyed = true; }
        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (this is Transform) throw new InvalidOperationException("Can't destroy Transform component.");
            Destroyed(gameObject.activeInHierarchy);
            gameObject.components.Remove(this);
        }

        /// <summary>Copies serialized state (public or [SerializeField] fields) the way Instantiate does, remapping references inside the copied tree.</summary>
        internal static void CopyFields(Component from, Component to, Dictionary<object, object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
                if (t != typeof(Behaviour) && t != typeof(MonoBehaviour))
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Private fields without [SerializeField] are copied here as well, and
                    // non-array reference fields outside the copied tree are shared rather than
                    // duplicated, while Unity's Instantiate gives the copy only serialized fields
                    // and copies nested serializable values.
                    if (f.IsInitOnly || f.IsNotSerialized) continue;
                    object v = f.GetValue(from);
                    if (v != null && map.TryGetValue(v, out object mapped)) v = mapped;
                    else if (v is ICloneable cl && !(v is string) && f.FieldType.IsArray) v = cl.Clone();
                    f.SetValue(to, v);
                }
            to.CopiedFrom(from);
        }
        internal virtual void CopiedFrom(Component from) { }
    }

    public partial class Behaviour : Component
    {
        bool enabledValue = true;
        internal bool awoken, started, running;
        public bool isActiveAndEnabled => enabledValue && gameObject.activeInHierarchy;
        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                if (!gameObject.activeInHierarchy) return;
                if (value) Activated(); else Deactivated();
            }
        }

        internal void Activated()
        {
            if (destroyed) return;
            if (!awoken)
            {
                awoken = true;
                Host.Call(this, "Awake");
                if (destroyed || gameObject.destroyed) return;
            }
            if (!enabledValue || running) return;
            running = true;
            Host.Register(this);
            Host.Call(this, "OnEnable");
        }
        internal virtual void Deactivated()
        {
            if (!running) return;
            running = false;
            Host.Call(this, "OnDisable");
        }
        internal override void Destroyed(bool wasActive)
        {
            if (destroyed) return;
            if (running) Deactivated();
            destroyed = true;
            if (awoken) Host.Call(this, "OnDestroy");
            Host.Unregister(this);
        }
    }

    public partial class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!isActiveAndEnabled)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            coroutines.Add(co);
            co.Step();
            return co;
        }
        public void StopAllCoroutines() { foreach (Coroutine co in coroutines.ToList()) co.Stop(); }

        internal override void Deactivated()
        {
            // Coroutines stop here both when the behaviour is disabled and when its object goes
            // inactive, while Unity stops them only when the game object is deactivated or
            // destroyed, not when the behaviour alone is disabled.
            StopAllCoroutines();
            base.Deactivated();
        }
    }

    public partial class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentValue;
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get => parentValue; set => SetParent(value); }
        public Transform root => parentValue == null ? this : parentValue.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        /// <summary>
        /// The world position here combines only parent positions and scales and ignores parent
        /// rotation, and rotation is the local rotation itself, unlike Unity, where both include
        /// every parent's rotation.
        /// </summary>
        public Vector3 position
        {
            get => parentValue == null ? localPosition : parentValue.position + Vector3.Scale(parentValue.lossyScale, localPosition);
            set => localPosition = parentValue == null ? value : Vector3.Div(value - parentValue.position, parentValue.lossyScale);
        }
        public Vector3 lossyScale => parentValue == null ? localScale : Vector3.Scale(parentValue.lossyScale, localScale);
        public Quaternion rotation { get => localRotation; set => localRotation = value; }
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 eulerAngles { get => localEulerAngles; set => localEulerAngles = value; }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentValue)) return;
            Vector3 world = position;
            bool wasActive = gameObject.activeInHierarchy;
            parentValue?.children.Remove(this);
            parentValue = p;
            p?.children.Add(this);
            if (worldPositionStays) position = world;
            if (gameObject.activeInHierarchy != wasActive)
            {
                // Re-parenting under an inactive (or active) parent switches the subtree's behaviours.
                var bs = gameObject.GetComponentsInChildren<Behaviour>(true);
                foreach (var b in bs) if (wasActive) b.Deactivated(); else if (b.gameObject.activeInHierarchy) b.Activated();
            }
        }
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.gameObject.name == part);
                if (t == null) return null;
            }
            return t;
        }
    }
}
