// Stand-in for the Lua bridge: a Lua environment handed on to the MoonSharp interpreter, and the bridge's attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Loaders;

namespace XLua
{
    public enum GenFlag { No = 0 }
    public enum HotfixFlag { Stateless = 0 }
    /// <summary>
    /// These attributes ignore their flags and do nothing here, while in xLua they mark types for
    /// code generation, hotfix or reflection.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class LuaCallCSharpAttribute : Attribute { public LuaCallCSharpAttribute(GenFlag flag = GenFlag.No) { } }
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class CSharpCallLuaAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class ReflectionUseAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class HotfixAttribute : Attribute { public HotfixAttribute(HotfixFlag flag = HotfixFlag.Stateless) { } }

    /// <summary>
    /// Unlike xLua's LuaEnv, this one offers no Dispose, Tick or garbage-collection calls.
    /// </summary>
    public class LuaEnv
    {
        public delegate byte[] CustomLoader(ref string filepath);
        readonly Script script;
        readonly List<CustomLoader> loaders = new List<CustomLoader>();
        public LuaTable Global { get; }

        public LuaEnv()
        {
            // Any C# object may be handed to Lua (as the bridge allows), not only registered types.
            UserData.RegistrationPolicy = MoonSharp.Interpreter.Interop.InteropRegistrationPolicy.Automatic;
            script = new Script(CoreModules.Preset_Complete);
            script.Options.DebugPrint = s => UnityEngine.Debug.Log(s);
            script.Options.ScriptLoader = new Loader(this);
            Global = new LuaTable(script.Globals);
        }

        /// <summary>Tried in the order added by require; a loader answers null to pass.</summary>
        public void AddLoader(CustomLoader loader) => loaders.Add(loader);

        /// <summary>
        /// This takes no chunk name or environment table, both of which xLua's DoString accepts.
        /// </summary>
        public object[] DoString(string chunk) => Results(script.DoString(chunk));

        internal static object[] Results(DynValue v)
        {
            if (v.Type == DataType.Tuple) return v.Tuple.Select(ToClr).ToArray();
            return v.IsVoid() ? new object[0] : new[] { ToClr(v) };
        }
        internal static object ToClr(DynValue v) => v.Type switch
        {
            DataType.Function => new LuaFunction(v),
            DataType.Table => new LuaTable(v.Table),
            _ => v.ToObject(),
        };

        sealed class Loader : ScriptLoaderBase
        {
            readonly LuaEnv env;
            public Loader(LuaEnv env) { this.env = env; }
            public override string ResolveModuleName(string modname, Table globalContext) => modname;
            public override bool ScriptFileExists(string name) => Load(name) != null;
            public override object LoadFile(string file, Table globalContext)
                => Load(file) is byte[] b ? Encoding.UTF8.GetString(b) : throw new ScriptRuntimeException("module '" + file + "' not found");
            byte[] Load(string name)
            {
                foreach (CustomLoader l in env.loaders)
                {
                    string path = name;
                    // A path the loader rewrites through ref is dropped here, while xLua uses it
                    // as the chunk name.
                    byte[] bytes = l(ref path);
                    if (bytes != null) return bytes;
                }
                // When no added loader answers, require fails here, while xLua still tries its
                // built-in loaders after them.
                return null;
            }
        }
    }

    public class LuaTable
    {
        readonly Table table;
        internal LuaTable(Table table) { this.table = table; }

        /// <summary>A Lua value as T: a LuaFunction, a [CSharpCallLua] delegate over a Lua function, or a plain value. Nil answers default.</summary>
        public T Get<T>(string key) => (T)Convert(table.Get(key), typeof(T));

        internal static object Convert(DynValue v, Type t)
        {
            if (v.IsNil()) return null;
            if (t == typeof(LuaFunction)) return new LuaFunction(v);
            if (typeof(Delegate).IsAssignableFrom(t)) return MakeDelegate(new LuaFunction(v), t);
            if (t == typeof(object)) return LuaEnv.ToClr(v);
            return v.ToObject(t);
        }

        /// <summary>Builds a delegate of the given type whose body calls the Lua function and converts the first result.</summary>
        static Delegate MakeDelegate(LuaFunction fn, Type delegateType)
        {
            var invoke = delegateType.GetMethod("Invoke");
            var ps = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            Expression args = Expression.NewArrayInit(typeof(object), ps.Select(p => Expression.Convert(p, typeof(object))));
            Expression call = Expression.Call(Expression.Constant(fn), typeof(LuaFunction).GetMethod(nameof(LuaFunction.CallFor), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic), args, Expression.Constant(invoke.ReturnType, typeof(Type)));
            Expression body = invoke.ReturnType == typeof(void) ? call : Expression.Convert(call, invoke.ReturnType);
            return Expression.Lambda(delegateType, body, ps).Compile();
        }
    }

    public class LuaFunction
    {
        readonly DynValue fn;
        internal LuaFunction(DynValue fn) { this.fn = fn; }
        public object[] Call(params object[] args) => LuaEnv.Results(Invoke(args));
        /// <summary>Calls and converts the first result to the type a delegate returns.</summary>
        internal object CallFor(object[] args, Type returnType)
        {
            DynValue r = Invoke(args);
            if (returnType == typeof(void)) return null;
            // Results after the first are dropped here, while xLua hands them to the delegate's
            // out and ref parameters.
            if (r.Type == DataType.Tuple) r = r.Tuple.Length > 0 ? r.Tuple[0] : DynValue.Nil;
            return LuaTable.Convert(r, returnType);
        }
        DynValue Invoke(object[] args)
        {
            Script s = fn.Function.OwnerScript;
            return s.Call(fn, (args ?? new object[0]).Select(a => a == null ? DynValue.Nil : DynValue.FromObject(s, a)).ToArray());
        }
    }
}
