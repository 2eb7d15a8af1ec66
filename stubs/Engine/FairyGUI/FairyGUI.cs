// Stand-in for the UI library: packages read from the XML asset format, panels, and the object tree the game's views are built from. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace FairyGUI
{
    public delegate void EventCallback0();
    public delegate void EventCallback1(EventContext context);
    public delegate void ListItemRenderer(int index, GObject item);
    public delegate void PlayCompleteCallback();

    public class EventContext
    {
        public object sender { get; internal set; }
        public object data { get; internal set; }
    }

    /// <summary>Callbacks of one event; Call(data) is how a host clicks.</summary>
    public class EventListener
    {
        readonly object owner;
        readonly List<Delegate> callbacks = new List<Delegate>();
        internal EventListener(object owner) { this.owner = owner; }
        /// <summary>A callback already added is not added twice.</summary>
        public void Add(EventCallback0 cb) { callbacks.Remove(cb); callbacks.Add(cb); }
        public void Add(EventCallback1 cb) { callbacks.Remove(cb); callbacks.Add(cb); }
        public void Call() => Call(null);
        public void Call(object data)
        {
            var context = new EventContext { sender = owner, data = data };
            foreach (Delegate d in callbacks.ToList())
            {
                if (d is EventCallback0 c0) c0();
                else ((EventCallback1)d)(context);
            }
        }
    }

    /// <summary>Advances transitions and movie clips on engine time through a hidden persistent object.</summary>
    internal class UITicker : MonoBehaviour
    {
        static UITicker inst;
        readonly List<Func<bool>> ticks = new List<Func<bool>>();
        /// <summary>The tick runs each frame until it answers false.</summary>
        internal static void Add(Func<bool> tick)
        {
            if (inst == null)
            {
                var go = new GameObject("UITicker");
                DontDestroyOnLoad(go);
                inst = go.AddComponent<UITicker>();
            }
            inst.ticks.Add(tick);
        }
        void Update() { foreach (var t in ticks.ToList()) if (!t()) ticks.Remove(t); }
    }

    /// <summary>The stage starts with the UI's first package: it makes the camera the UI is seen through, "Stage Camera", kept across scene loads.</summary>
    internal static class Stage
    {
        static Camera camera;
        internal static void Instantiate()
        {
            if (camera != null) return;
            var go = new GameObject("Stage Camera");
            UnityEngine.Object.DontDestroyOnLoad(go);
            camera = go.AddComponent<Camera>();
        }
    }

    public class GObject
    {
        public string name = "";
        public object data;
        public GComponent parent { get; internal set; }
        public bool visible = true;
        public float alpha = 1f;
        public bool touchable = true;
        public bool grayed;
        public virtual string text { get; set; } = "";
        public virtual string icon { get; set; }
        public string resourceURL { get; internal set; }
        internal UIPackage package;
        EventListener onClickValue;
        public EventListener onClick => onClickValue ??= new EventListener(this);
        public bool isDisposed { get; private set; }

        public GComponent asCom => this as GComponent;
        public GButton asButton => this as GButton;
        public GLabel asLabel => this as GLabel;
        public GList asList => this as GList;
        public GLoader asLoader => this as GLoader;
        public GTextField asTextField => this as GTextField;
        public GTextInput asTextInput => this as GTextInput;
        public GProgressBar asProgress => this as GProgressBar;

        public virtual void Dispose() { isDisposed = true; parent?.RemoveChild(this); }

        /// <summary>Reads what the package element sets: the common attributes, then the kind's own.</summary>
        internal virtual void Read(XElement e)
        {
            name = (string)e.Attribute("name") ?? "";
            if (e.Attribute("text") != null) text = (string)e.Attribute("text");
            if (e.Attribute("icon") != null) icon = (string)e.Attribute("icon");
            if (e.Attribute("visible") != null) visible = (bool)e.Attribute("visible");
        }
    }

    public class GComponent : GObject
    {
        readonly List<GObject> children = new List<GObject>();
        readonly List<Controller> controllers = new List<Controller>();
        readonly List<Transition> transitions = new List<Transition>();
        public int numChildren => children.Count;
        public GObject GetChild(string name) => children.FirstOrDefault(c => c.name == name);
        public GObject GetChildAt(int index) => children[index];
        public int GetChildIndex(GObject child) => children.IndexOf(child);
        public GObject AddChild(GObject child) => AddChildAt(child, children.Count);
        public GObject AddChildAt(GObject child, int index)
        {
            child.parent?.RemoveChild(child);
            children.Insert(index, child);
            child.parent = this;
            return child;
        }
        public GObject RemoveChild(GObject child)
        {
            if (children.Remove(child)) child.parent = null;
            return child;
        }
        public Controller GetController(string name) => controllers.FirstOrDefault(c => c.name == name);
        public Transition GetTransition(string name) => transitions.FirstOrDefault(t => t.name == name);
        /// <summary>Disposes the children too and stops the transitions.</summary>
        public override void Dispose()
        {
            foreach (Transition t in transitions) t.Stop();
            foreach (GObject c in children.ToList()) c.Dispose();
            base.Dispose();
        }

        string ownTitle = "", ownIcon;
        /// <summary>A label's or button's title: the text of its "title" child when it has one.</summary>
        internal string Title
        {
            get => GetChild("title")?.text ?? ownTitle;
            set { GObject t = GetChild("title"); if (t != null) t.text = value; else ownTitle = value; }
        }
        /// <summary>A label's or button's icon: the url of its "icon" child when it has one.</summary>
        internal string Icon
        {
            get => GetChild("icon") is GObject i ? i.icon : ownIcon;
            set { GObject i = GetChild("icon"); if (i != null) i.icon = value; else ownIcon = value; }
        }

        internal override void Read(XElement e)
        {
            foreach (XElement c in e.Elements())
            {
                switch (c.Name.LocalName)
                {
                    case "controller": controllers.Add(new Controller(c)); break;
                    case "transition": transitions.Add(new Transition(c, this)); break;
                    default: AddChild(UIPackage.Build(c, package)); break;
                }
            }
            base.Read(e);
        }
    }

    public class GLabel : GComponent
    {
        public override string text { get => Title; set => Title = value; }
        public override string icon { get => Icon; set => Icon = value; }
        public string title { get => text; set => text = value; }
    }

    public class GButton : GComponent
    {
        public override string text { get => Title; set => Title = value; }
        public override string icon { get => Icon; set => Icon = value; }
        public string title { get => text; set => text = value; }
    }

    public class GProgressBar : GComponent
    {
        public double value;
        internal override void Read(XElement e) { base.Read(e); value = (double?)e.Attribute("value") ?? 0; }
    }

    public class GGraph : GObject { }

    /// <summary>Text whose template holds {name} or {name=default} variables for SetVar/FlushVars.</summary>
    public class GTextField : GObject
    {
        string template = "", shown = "";
        Dictionary<string, string> vars;
        public override string text { get => shown; set { template = value ?? ""; shown = vars == null ? template : Apply(); } }
        public GTextField SetVar(string name, string value) { (vars ??= new Dictionary<string, string>())[name] = value; return this; }
        public void FlushVars() => shown = Apply();
        string Apply() => System.Text.RegularExpressions.Regex.Replace(template, @"\{(\w+)(?:=([^}]*))?\}",
            m => vars != null && vars.TryGetValue(m.Groups[1].Value, out string v) ? v : m.Groups[2].Value);
    }
    public class GTextInput : GTextField { }

    public class GMovieClip : GObject
    {
        int start, end, times, endAt;
        public float timeScale = 1f;
        /// <summary>
        /// playing starts false in this stub, so a clip advances only after SetPlaySettings is
        /// called, while FairyGUI's movie clips play by default.
        /// </summary>
        public bool playing { get; private set; }
        public int frame;
        public int frameCount = 1;
        public float interval = 0.1f;
        EventListener onPlayEndValue;
        public EventListener onPlayEnd => onPlayEndValue ??= new EventListener(this);

        /// <summary>Plays frames start..end (-1 the last) times times (0 forever), stopping at endAt (-1 the end).</summary>
        public void SetPlaySettings(int start, int end, int times, int endAt)
        {
            this.start = start; this.end = end < 0 ? frameCount - 1 : end; this.times = times; this.endAt = endAt < 0 ? this.end : endAt;
            frame = start;
            if (playing) return;
            playing = true;
            float elapsed = 0f;
            int passes = 0;
            UITicker.Add(() =>
            {
                if (!playing || isDisposed) return false;
                elapsed += Time.deltaTime * timeScale;
                while (elapsed >= interval && playing)
                {
                    elapsed -= interval;
                    if (frame < this.end) { frame++; continue; }
                    passes++;
                    if (this.times > 0 && passes >= this.times) { frame = this.endAt; playing = false; onPlayEnd.Call(); }
                    else frame = this.start;
                }
                return playing;
            });
        }
    }

    public class NTexture
    {
        public Texture nativeTexture { get; }
        public NTexture(Texture texture) { nativeTexture = texture; }
        public int width => nativeTexture?.width ?? 0;
    }

    public class Image { public NTexture texture; }

    /// <summary>Shows a package item (ui://Package/Item) as its component or movie clip; any other url is external and goes through LoadExternal.</summary>
    public class GLoader : GObject
    {
        string urlValue;
        public NTexture texture { get; private set; }
        public GComponent component { get; private set; }
        public GMovieClip movieClip { get; private set; }
        public Image image { get; } = new Image();
        /// <summary>This project's addition: the asset inside the bundle that url names.</summary>
        public string abName;
        public override string icon { get => url; set => url = value; }
        public string url
        {
            get => urlValue;
            set
            {
                if (urlValue == value) return;
                ClearContent();
                urlValue = value;
                if (string.IsNullOrEmpty(value)) return;
                if (value.StartsWith("ui://"))
                {
                    GObject o = UIPackage.CreateObjectFromURL(value);
                    component = o as GComponent;
                    movieClip = o as GMovieClip;
                    if (o == null) Debug.LogWarning("FairyGUI: resource not found - " + value);
                }
                else LoadExternal();
            }
        }
        void ClearContent()
        {
            if (texture != null) FreeExternal(texture);
            component?.Dispose(); movieClip?.Dispose();
            texture = null; image.texture = null; component = null; movieClip = null;
        }
        public override void Dispose() { ClearContent(); base.Dispose(); }
        protected virtual void LoadExternal()
        {
            Texture t = Resources.Load<Texture>(url);
            if (t != null) onExternalLoadSuccess(new NTexture(t)); else onExternalLoadFailed();
        }
        protected virtual void FreeExternal(NTexture texture) { }
        protected void onExternalLoadSuccess(NTexture tex) { texture = tex; image.texture = tex; }
        protected void onExternalLoadFailed() { texture = null; image.texture = null; }
        internal override void Read(XElement e) { base.Read(e); abName = (string)e.Attribute("abName"); if (e.Attribute("url") != null) url = (string)e.Attribute("url"); }
    }

    /// <summary>A list whose items come from its default item's url; with numItems set, itemRenderer fills each.</summary>
    public class GList : GComponent
    {
        public string defaultItem;
        public ListItemRenderer itemRenderer;
        int numItemsValue;
        bool isVirtual;
        readonly List<GObject> pool = new List<GObject>();
        EventListener onClickItemValue;
        public EventListener onClickItem => onClickItemValue ??= new EventListener(this);
        /// <summary>
        /// In this stub, SetVirtual only makes numItems read back the count that was set. Every
        /// item still becomes a child, whereas FairyGUI's virtual list creates children only for
        /// the items in view.
        /// </summary>
        public void SetVirtual() => isVirtual = true;
        /// <summary>
        /// Returns the index unchanged, which holds here because each item of a list is its own
        /// child. In FairyGUI, a virtual list reuses its few children as it scrolls, so the child
        /// and item indices can differ.
        /// </summary>
        public int ChildIndexToItemIndex(int index) => index;
        public int numItems
        {
            get => isVirtual ? numItemsValue : numChildren;
            set
            {
                numItemsValue = value;
                while (numChildren > value) RemoveChildToPool(GetChildAt(numChildren - 1));
                while (numChildren < value) AddItemFromPool();
                for (int i = 0; i < value; i++) itemRenderer?.Invoke(i, GetChildAt(i));
            }
        }
        public GObject GetFromPool(string url)
        {
            url ??= defaultItem;
            GObject o = pool.FirstOrDefault(p => p.resourceURL == url);
            if (o != null) { pool.Remove(o); return o; }
            o = UIPackage.CreateObjectFromURL(url);
            // Only objects newly made here are wired to onClickItem, so children added with
            // AddChild or read from the package never fire it. FairyGUI's list hooks the click of
            // every child added to it.
            if (o != null) o.onClick.Add(c => onClickItem.Call(o));
            return o;
        }
        public GObject AddItemFromPool() => AddItemFromPool(null);
        public GObject AddItemFromPool(string url) => AddChild(GetFromPool(url));
        public void RemoveChildToPool(GObject child) { RemoveChild(child); pool.Add(child); }
        internal override void Read(XElement e) { defaultItem = (string)e.Attribute("item"); base.Read(e); }
    }

    public class Controller
    {
        public readonly string name;
        readonly string[] pages;
        int selected;
        EventListener onChangedValue;
        public EventListener onChanged => onChangedValue ??= new EventListener(this);
        internal Controller(XElement e)
        {
            name = (string)e.Attribute("name");
            string p = (string)e.Attribute("pages") ?? "2";
            pages = int.TryParse(p, out int n) ? Enumerable.Range(0, n).Select(i => i.ToString()).ToArray() : p.Split(',');
            selected = (int?)e.Attribute("selected") ?? 0;
        }
        public int pageCount => pages.Length;
        public int selectedIndex
        {
            get => selected;
            set
            {
                if (value < -1 || value >= pages.Length) throw new ArgumentOutOfRangeException(nameof(value), "Invalid selected index " + value);
                if (selected == value) return;
                selected = value;
                onChanged.Call();
            }
        }
    }

    /// <summary>Plays for its duration (scaled by timeScale) on engine time, then calls back.</summary>
    public class Transition
    {
        public readonly string name;
        public float duration;
        public float timeScale = 1f;
        int generation;
        readonly GComponent owner;
        internal Transition(XElement e, GComponent owner) { this.owner = owner; name = (string)e.Attribute("name"); duration = (float?)e.Attribute("duration") ?? 0.5f; }
        public void Play() => Play(null);
        /// <summary>
        /// Here Play only waits out the duration before calling back. FairyGUI's transitions also
        /// animate the properties of the owner's children that the transition's items name.
        /// </summary>
        public void Play(PlayCompleteCallback onComplete)
        {
            int run = ++generation;
            float elapsed = 0f;
            UITicker.Add(() =>
            {
                if (run != generation || owner.isDisposed) return false;
                elapsed += Time.deltaTime * timeScale;
                if (elapsed < duration) return true;
                onComplete?.Invoke();
                return false;
            });
        }
        /// <summary>
        /// This Stop only cancels the pending run, so its callback never fires. FairyGUI's Stop
        /// also sets the animated values to their end state by default.
        /// </summary>
        public void Stop() => generation++;
    }

    /// <summary>A package of components, read from a bundle's or a Resources file's &lt;package&gt; element.</summary>
    public class UIPackage
    {
        static readonly Dictionary<string, UIPackage> packages = new Dictionary<string, UIPackage>();
        static Type loaderType = typeof(GLoader);
        public string name { get; private set; }
        readonly Dictionary<string, XElement> items = new Dictionary<string, XElement>();

        static UIPackage()
        {
            Host.BeforeReset += () => { packages.Clear(); loaderType = typeof(GLoader); };
        }

        public static UIPackage AddPackage(AssetBundle bundle) => Add(bundle?.Source);
        public static UIPackage AddPackage(string descFilePath) => Add(Resources.Source(descFilePath) ?? throw new Exception("FairyGUI: Cannot load ui package in '" + descFilePath + "'"));
        static UIPackage Add(AssetSource source)
        {
            if (source == null) throw new ArgumentNullException("bundle");
            XElement e = source.Elements("package").FirstOrDefault() ?? throw new Exception("FairyGUI: no package in " + source.Path);
            Stage.Instantiate();
            if (packages.TryGetValue((string)e.Attribute("name"), out UIPackage added)) return added;
            var pkg = new UIPackage { name = (string)e.Attribute("name") };
            foreach (XElement item in e.Elements()) pkg.items[(string)item.Attribute("name")] = item;
            return packages[pkg.name] = pkg;
        }
        public static UIPackage GetByName(string name) => packages.TryGetValue(name, out UIPackage p) ? p : null;
        public static GObject CreateObject(string pkgName, string resName) => GetByName(pkgName)?.CreateObject(resName);
        public static GObject CreateObjectFromURL(string url)
        {
            if (url == null || !url.StartsWith("ui://")) return null;
            string[] parts = url.Substring(5).Split('/');
            return parts.Length == 2 ? CreateObject(parts[0], parts[1]) : null;
        }
        public GObject CreateObject(string resName)
        {
            if (!items.TryGetValue(resName, out XElement e)) return null;
            GObject o = Build(e, this);
            o.resourceURL = "ui://" + name + "/" + resName;
            return o;
        }
        internal static void SetLoader(Type t) => loaderType = t;

        internal static GObject Build(XElement e, UIPackage pkg)
        {
            string src = (string)e.Attribute("src");
            if (src != null)
            {
                GObject made = pkg.CreateObject(src) ?? throw new Exception("FairyGUI: no item " + src + " in " + pkg.name);
                made.name = (string)e.Attribute("name") ?? made.name;
                return made;
            }
            GObject o = e.Name.LocalName switch
            {
                "component" => new GComponent(),
                "label" => new GLabel(),
                "button" => new GButton(),
                "list" => new GList(),
                "text" => new GTextField(),
                "input" => new GTextInput(),
                "loader" => (GObject)Activator.CreateInstance(loaderType),
                "progress" => new GProgressBar(),
                "graph" => new GGraph(),
                "movieclip" => new GMovieClip { frameCount = (int?)e.Attribute("frames") ?? 1, interval = (float?)e.Attribute("interval") ?? 0.1f },
                _ => throw new Exception("FairyGUI: unknown element " + e.Name.LocalName),
            };
            o.package = pkg;
            o.Read(e);
            return o;
        }
    }

    /// <summary>Shows a package component on its GameObject.</summary>
    public class UIPanel : MonoBehaviour
    {
        public string packageName;
        public string componentName;
        /// <summary>The Resources path the package is added from when it is not in yet.</summary>
        public string packagePath;
        public int sortingOrder;
        GComponent uiValue;
        public GComponent ui { get { if (uiValue == null) CreateUI(); return uiValue; } }
        public void CreateUI()
        {
            if (uiValue != null) return;
            if (UIPackage.GetByName(packageName) == null && !string.IsNullOrEmpty(packagePath)) UIPackage.AddPackage(packagePath);
            uiValue = UIPackage.CreateObject(packageName, componentName)?.asCom;
            if (uiValue == null) Debug.LogError("FairyGUI: no component " + packageName + "/" + componentName);
        }
        /// <summary>
        /// This stub only stores the value and ignores apply. In FairyGUI, apply set to true also
        /// reorders the panel among the others on the stage.
        /// </summary>
        public void SetSortingOrder(int value, bool apply) => sortingOrder = value;
        void OnDestroy() => uiValue?.Dispose();
        internal override void CopiedFrom(Component from) => uiValue = null;
    }

    public class GRoot : GComponent
    {
        static GRoot instance;
        public static GRoot inst => instance ??= new GRoot();
        public Vector2 scale = Vector2.one;
        /// <summary>Screen points have y down from the top; the root's space is the screen divided by its scale.</summary>
        public Vector2 GlobalToLocal(Vector2 p) => new Vector2(p.x / scale.x, p.y / scale.y);
    }

    public class BaseFont { public string name; }
    public static class UIConfig { public static string defaultFont = ""; }
    public static class FontManager
    {
        static readonly Dictionary<string, BaseFont> fonts = new Dictionary<string, BaseFont>();
        public static BaseFont GetFont(string name) => fonts.TryGetValue(name, out BaseFont f) ? f : fonts[name] = new BaseFont { name = name };
        public static void RegisterFont(BaseFont font, string alias) => fonts[alias ?? font.name] = font;
    }
    public static class UIObjectFactory
    {
        /// <summary>Every GLoader made after this is of the given type.</summary>
        public static void SetLoaderExtension(Type type) => UIPackage.SetLoader(type);
    }

    /// <summary>Gestures recognized on an object. Nothing feeds touches here; they only attach.</summary>
    public class LongPressGesture { public GObject host { get; } public LongPressGesture(GObject host) { this.host = host; } }
    public class PinchGesture { public GObject host { get; } public PinchGesture(GObject host) { this.host = host; } }
    public class RotationGesture { public GObject host { get; } public RotationGesture(GObject host) { this.host = host; } }
    public class SwipeGesture { public GObject host { get; } public SwipeGesture(GObject host) { this.host = host; } }
}
