// Stand-in for the hot-fix runtime: loads the hot-fix assembly's bytes into this process and works on its types by reflection.
// LoadAssembly reuses an assembly of the same name that the process has already loaded (the runtime resolves hot types by
// name; a second copy from the bytes would have its own statics); only otherwise, as in the player, are the bytes loaded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Runtime.ExceptionServices;
using ILRuntime.CLR.Method;
using ILRuntime.CLR.TypeSystem;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;

namespace ILRuntime.Runtime.Enviorment
{
    public unsafe delegate StackObject* CLRRedirectionDelegate(ILIntepreter intp, StackObject* esp, IList<object> mStack, CLRMethod method, bool isNewObj);

    /// <summary>The hot-fix domain. Hot types are real types here, so they run directly; registrations are only recorded.</summary>
    public class AppDomain
    {
        public Dictionary<string, IType> LoadedTypes { get; } = new Dictionary<string, IType>();
        public DelegateManager DelegateManager { get; } = new DelegateManager();
        public Debugger.DebugService DebugService { get; } = new Debugger.DebugService();
        public List<CrossBindingAdaptor> Adaptors { get; } = new List<CrossBindingAdaptor>();
        public Dictionary<MethodBase, CLRRedirectionDelegate> Redirections { get; } = new Dictionary<MethodBase, CLRRedirectionDelegate>();

        public void LoadAssembly(Stream stream, Stream symbol, object symbolReader)
        {
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            byte[] dll = ms.ToArray(), pdb = null;
            if (symbol != null) { var ps = new MemoryStream(); symbol.CopyTo(ps); pdb = ps.ToArray(); }
            string name;
            using (var pe = new PEReader(new MemoryStream(dll)))
            {
                MetadataReader md = pe.GetMetadataReader();
                name = md.GetString(md.GetAssemblyDefinition().Name);
            }
            Assembly asm = System.AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name)
                ?? (pdb == null ? Assembly.Load(dll) : Assembly.Load(dll, pdb));
            foreach (Type t in asm.GetTypes()) LoadedTypes[t.FullName] = new ILType(t, this);
        }

        public void RegisterCrossBindingAdaptor(CrossBindingAdaptor adaptor) => Adaptors.Add(adaptor);
        public void RegisterCLRMethodRedirection(MethodBase method, CLRRedirectionDelegate func) => Redirections[method] = func;

        IType Find(string type) => LoadedTypes.TryGetValue(type, out IType t) ? t : throw new KeyNotFoundException("Cannot find Type:" + type);

        /// <summary>Calls the method of that name taking as many arguments as given; static when instance is null.</summary>
        public object Invoke(string type, string method, object instance, params object[] p)
        {
            IMethod m = Find(type).GetMethod(method, p?.Length ?? 0) ?? throw new MissingMethodException(type, method);
            if (instance is ILTypeInstance il) instance = il.CLRInstance;
            try { return ((ILMethod)m).Info.Invoke(instance, p); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
        }

        public object Instantiate(string type, object[] args = null)
        {
            Type t = Find(type).TypeForCLR;
            bool fits = args != null && t.GetConstructors().Any(c => c.GetParameters().Length == args.Length);
            object o = fits ? Activator.CreateInstance(t, args) : Activator.CreateInstance(t);
            return new ILTypeInstance((ILType)Find(type), o);
        }
    }

    public class DelegateManager
    {
        public List<Type[]> MethodDelegates { get; } = new List<Type[]>();
        public List<Type> Convertors { get; } = new List<Type>();
        public void RegisterMethodDelegate<T1>() => MethodDelegates.Add(new[] { typeof(T1) });
        public void RegisterMethodDelegate<T1, T2>() => MethodDelegates.Add(new[] { typeof(T1), typeof(T2) });
        public void RegisterFunctionDelegate<TResult>() => MethodDelegates.Add(new[] { typeof(TResult) });
        public void RegisterDelegateConvertor<T>(Func<Delegate, Delegate> action) => Convertors.Add(typeof(T));
    }

    public abstract class CrossBindingAdaptor { }
}

namespace ILRuntime.Runtime.Debugger
{
    /// <summary>No debugger attaches here: the port asked for is only recorded.</summary>
    public class DebugService
    {
        public int Port { get; private set; }
        public void StartDebugService(int port) => Port = port;
    }
}

namespace ILRuntime.Runtime.Intepreter
{
    public class ILTypeInstance
    {
        public ILTypeInstance(ILType type, bool createFields = true) { Type = type; }
        internal ILTypeInstance(ILType type, object instance) { Type = type; CLRInstance = instance; }
        public ILType Type { get; }
        public object CLRInstance { get; set; }
    }

    /// <summary>No interpreter runs here (hot code is compiled); this only carries the domain for redirections.</summary>
    public class ILIntepreter
    {
        public Enviorment.AppDomain AppDomain { get; }
        public unsafe void Free(StackObject* esp) { }
        public static unsafe StackObject* PushObject(StackObject* esp, IList<object> mStack, object obj, bool isBox = true)
        {
            esp->Value = mStack.Count;
            mStack.Add(obj);
            return esp + 1;
        }
    }
}

namespace ILRuntime.Runtime.Stack
{
    public struct StackObject
    {
        /// <summary>Index of the managed object in the managed stack.</summary>
        public int Value;
        public static unsafe object ToObject(StackObject* esp, Enviorment.AppDomain domain, IList<object> mStack) => mStack[esp->Value];
    }
}

namespace ILRuntime.CLR.TypeSystem
{
    public interface IType
    {
        Type TypeForCLR { get; }
        IMethod GetMethod(string name, int paramCount, bool declaredOnly = false);
    }

    /// <summary>A type of the hot-fix assembly.</summary>
    public class ILType : IType
    {
        internal ILType(Type t, Runtime.Enviorment.AppDomain domain) { TypeForCLR = t; }
        public Type TypeForCLR { get; }
        public string FullName => TypeForCLR.FullName;
        public IMethod GetMethod(string name, int paramCount, bool declaredOnly = false)
        {
            var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | (declaredOnly ? BindingFlags.DeclaredOnly : 0);
            MethodInfo m = TypeForCLR.GetMethods(flags).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == paramCount);
            return m == null ? null : new ILMethod(m);
        }
        public override string ToString() => FullName;
    }

    /// <summary>A type of the main program, as a redirection sees it.</summary>
    public class CLRType : IType
    {
        public Type TypeForCLR { get; }
        public IMethod GetMethod(string name, int paramCount, bool declaredOnly = false)
        {
            MethodInfo m = TypeForCLR.GetMethods().FirstOrDefault(x => x.Name == name && x.GetParameters().Length == paramCount);
            return m == null ? null : new ILMethod(m);
        }
    }
}

namespace ILRuntime.CLR.Method
{
    public interface IMethod { }

    public class ILMethod : IMethod
    {
        internal ILMethod(MethodInfo info) { Info = info; }
        public MethodInfo Info { get; }
    }

    public class CLRMethod : IMethod
    {
        public IType[] GenericArguments { get; }
    }
}
