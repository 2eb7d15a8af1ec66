// Stand-in for the engine's asset loading: Resources and asset bundles over the plain XML asset format (DESIGN.md).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace UnityEngine
{
    /// <summary>An asset type that reads its own child elements from the asset file.</summary>
    public interface IXmlAsset
    {
        void ReadXml(XElement element, AssetSource source);
    }

    /// <summary>One asset file (a bundle or a Resources path): its elements and the assets made from them.</summary>
    public class AssetSource
    {
        public readonly string Path;
        public readonly XElement Root;
        readonly Dictionary<XElement, Object> made = new Dictionary<XElement, Object>();
        internal AssetSource(string path) { Path = path; Root = XElement.Load(path); }

        public IEnumerable<XElement> Elements(string kind) => Root.Elements().Where(e => e.Name.LocalName.Equals(kind, StringComparison.OrdinalIgnoreCase));

        /// <summary>The asset with that name whose type fits T (the first fitting one when name is null).</summary>
        public Object Load(string name, Type type)
        {
            foreach (XElement e in Root.Elements())
            {
                if (name != null && (string)e.Attribute("name") != name) continue;
                Type t = Assets.TypeOf(e.Name.LocalName);
                if (t != null && type.IsAssignableFrom(t)) return Make(e, t);
            }
            return null;
        }
        internal void UnloadAll() { foreach (Object o in made.Values) o.DestroyNow(); made.Clear(); }

        Object Make(XElement e, Type t)
        {
            if (made.TryGetValue(e, out Object o) && o) return o;
            o = t == typeof(GameObject) ? BuildObject(e, null) : (Object)Activator.CreateInstance(t, true);
            o.name = (string)e.Attribute("name") ?? "";
            if (!(o is GameObject)) { Assets.SetMembers(o, e, this); (o as IXmlAsset)?.ReadXml(e, this); }
            return made[e] = o;
        }

        GameObject BuildObject(XElement e, Transform parent)
        {
            var go = new GameObject((string)e.Attribute("name") ?? "GameObject", true);
            if (e.Attribute("active") != null) go.SetActive((bool)e.Attribute("active"));
            if (e.Attribute("layer") != null) go.layer = (int)e.Attribute("layer");
            if (parent != null) go.transform.SetParent(parent, false);
            foreach (XElement c in e.Elements())
            {
                if (c.Name.LocalName == "gameobject") { BuildObject(c, go.transform); continue; }
                Type t = Assets.TypeOf(c.Name.LocalName) ?? throw new InvalidDataException(Path + ": no component type " + c.Name.LocalName);
                Component comp = t == typeof(Transform) ? go.transform : go.AddComponent(t);
                Assets.SetMembers(comp, c, this);
                (comp as IXmlAsset)?.ReadXml(c, this);
            }
            return go;
        }
    }

    public static class Assets
    {
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        static readonly HashSet<Assembly> scanned = new HashSet<Assembly>();

        /// <summary>The engine object type an element names (component or asset), searched in every loaded assembly.</summary>
        public static Type TypeOf(string name)
        {
            if (name.Equals("manifest", StringComparison.OrdinalIgnoreCase)) return typeof(AssetBundleManifest);
            lock (types)
            {
                if (types.TryGetValue(name, out Type t)) return t;
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    // Only this assembly and those built on it can hold engine object types.
                    if (!scanned.Add(a) || a != typeof(Object).Assembly && !a.GetReferencedAssemblies().Any(r => r.Name == typeof(Object).Assembly.GetName().Name)) continue;
                    Type[] all;
                    try { all = a.GetTypes(); } catch (ReflectionTypeLoadException x) { all = x.Types.Where(y => y != null).ToArray(); }
                    foreach (Type x in all)
                        if (typeof(Object).IsAssignableFrom(x) && !x.IsAbstract && !types.ContainsKey(x.Name)) types[x.Name] = x;
                }
                return types.TryGetValue(name, out t) ? t : null;
            }
        }

        /// <summary>Sets public fields and properties from the element's attributes.</summary>
        public static void SetMembers(object target, XElement e, AssetSource source)
        {
            foreach (XAttribute a in e.Attributes())
            {
                if (a.Name.LocalName == "name" && !(target is Component)) continue;
                Type t = target.GetType();
                FieldInfo f = t.GetField(a.Name.LocalName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                PropertyInfo p = f == null ? t.GetProperty(a.Name.LocalName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) : null;
                Type mt = f?.FieldType ?? p?.PropertyType;
                if (mt == null) throw new InvalidDataException(source.Path + ": " + t.Name + " has no member " + a.Name.LocalName);
                object v = Convert(a.Value, mt, source);
                if (f != null) f.SetValue(target, v); else p.SetValue(target, v);
            }
        }

        public static object Convert(string s, Type t, AssetSource source)
        {
            var inv = CultureInfo.InvariantCulture;
            if (t == typeof(string)) return s;
            if (t == typeof(int)) return int.Parse(s, inv);
            if (t == typeof(float)) return float.Parse(s, inv);
            if (t == typeof(bool)) return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);
            if (t.IsEnum) return Enum.Parse(t, s, true);
            float[] n() => s.Split(',').Select(x => float.Parse(x, inv)).ToArray();
            if (t == typeof(Vector2)) { var v = n(); return new Vector2(v[0], v[1]); }
            if (t == typeof(Vector3)) { var v = n(); return new Vector3(v[0], v[1], v.Length > 2 ? v[2] : 0); }
            if (t.IsArray) return ToArray(s.Split(';'), t.GetElementType(), source);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return Activator.CreateInstance(t, ToArray(s.Split(';'), t.GetGenericArguments()[0], source));
            if (typeof(Object).IsAssignableFrom(t)) return source.Load(s, t);
            throw new InvalidDataException(source.Path + ": can't read a " + t.Name + " from '" + s + "'");
        }
        static Array ToArray(string[] parts, Type et, AssetSource source)
        {
            Array arr = Array.CreateInstance(et, parts.Length);
            for (int i = 0; i < parts.Length; i++) arr.SetValue(Convert(parts[i], et, source), i);
            return arr;
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, AssetSource> loaded = new Dictionary<string, AssetSource>();
        /// <summary>The asset file behind a Resources path, or null.</summary>
        public static AssetSource Source(string path)
        {
            lock (loaded)
            {
                string file = Application.dataPath + "/Resources/" + path + ".xml";
                if (loaded.TryGetValue(file, out AssetSource s)) return s;
                return File.Exists(file) ? loaded[file] = new AssetSource(file) : null;
            }
        }
        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type type)
        {
            AssetSource s = Source(path);
            return s?.Load(System.IO.Path.GetFileName(path), type) ?? s?.Load(null, type);
        }
        /// <summary>
        /// Frees nothing in this stub, where Unity unloads the assets that nothing references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
        internal static void Reset() { lock (loaded) loaded.Clear(); }
    }

    public partial class AssetBundle : Object
    {
        static readonly List<AssetBundle> open = new List<AssetBundle>();
        internal AssetSource source;
        internal static void Reset() { open.Clear(); Resources.Reset(); }
        /// <summary>The bundle's own elements, for stand-ins that read their assets from it.</summary>
        public AssetSource Source => source;

        public static AssetBundle LoadFromFile(string path)
        {
            string full = System.IO.Path.GetFullPath(path);
            if (!File.Exists(full)) { Debug.LogError("Unable to open archive file: " + path); return null; }
            if (open.Any(b => b.source.Path == full))
            {
                Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            var bundle = new AssetBundle { source = new AssetSource(full), name = System.IO.Path.GetFileName(path) };
            open.Add(bundle);
            return bundle;
        }
        /// <summary>Completes on the next frame.</summary>
        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            // Completion here is any frame after this one, whatever the file's size, where Unity
            // finishes when its background load does.
            int frame = Time.frameCount;
            var request = new AssetBundleCreateRequest();
            request.done = () => Time.frameCount > frame;
            request.load = () => LoadFromFile(path);
            return request;
        }
        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));
        public Object LoadAsset(string name, Type type)
        {
            if (destroyed) throw new InvalidOperationException("The AssetBundle has been unloaded.");
            return source.Load(name, type);
        }
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) source.UnloadAll();
            open.Remove(this);
            destroyed = true;
        }
        public static void UnloadAllAssetBundles(bool unloadAllObjects) { foreach (AssetBundle b in open.ToList()) b.Unload(unloadAllObjects); }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal Func<AssetBundle> load;
        AssetBundle result;
        bool fetched;
        /// <summary>
        /// Before the next frame this gives null, where Unity stalls until the bundle is loaded;
        /// here the file is opened only on the first read once done.
        /// </summary>
        public AssetBundle assetBundle { get { if (!fetched && isDone) { fetched = true; result = load(); } return result; } }
    }

    /// <summary>The bundle list with each bundle's direct dependencies: &lt;manifest&gt;&lt;bundle name dependencies="a;b"/&gt;&lt;/manifest&gt;.</summary>
    public class AssetBundleManifest : Object, IXmlAsset
    {
        readonly Dictionary<string, string[]> deps = new Dictionary<string, string[]>();
        public void ReadXml(XElement element, AssetSource source)
        {
            foreach (XElement b in element.Elements("bundle"))
                deps[(string)b.Attribute("name")] = ((string)b.Attribute("dependencies") ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries);
        }
        public string[] GetDirectDependencies(string bundle) => deps.TryGetValue(bundle, out var d) ? d : new string[0];
        /// <summary>Every dependency, recursively, deepest first.</summary>
        public string[] GetAllDependencies(string bundle)
        {
            var all = new List<string>();
            void Visit(string b) { foreach (string d in GetDirectDependencies(b)) if (!all.Contains(d) && d != bundle) { Visit(d); all.Add(d); } }
            Visit(bundle);
            return all.ToArray();
        }
    }
}
