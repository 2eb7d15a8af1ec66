/*
 * Boots the ILRuntime interpreter from a persistent singleton. A coroutine reads ExcelData.dll
 * into the ordinary runtime and HotFix_Project.dll into an interpreted AppDomain. It then
 * registers the adaptors, delegate convertors and method redirections the interpreted code relies
 * on, runs the hotfix entry point, and adds AppMain and ScreenClickEffectManager. The remaining
 * public methods call hotfix static methods, look up hotfix types and methods, and create hotfix
 * instances by class name under the HotFix_Project namespace, so they work only after loading has
 * finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using FairyGUI;
using ILRuntime.CLR.Method;
using ILRuntime.CLR.TypeSystem;
using ILRuntime.Mono.Cecil.Cil;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;
using UnityEngine;
using Object = UnityEngine.Object;
using AppDomain = ILRuntime.Runtime.Enviorment.AppDomain;
public class HotFixEnter : MonoBehaviour
    {
        /// <summary>
        /// 热更新程序域
        /// </summary>
        public AppDomain _HotEnterMain;

        /// <summary>
        /// Set by the first instance to wake; the rest of the program reaches the hotfix domain
        /// through it.
        /// </summary>
        public static HotFixEnter _Instance;

        private MemoryStream fs;
        private MemoryStream p;
        private MemoryStream es;
        void Awake()
        {
            // A second copy destroys its own GameObject so only one loader runs.
            if (_Instance!=null)
            {
                Destroy(gameObject);
            }
            else
            {
                _Instance = this;
            }

            DontDestroyOnLoad(this);
        }
        void Start()
        {
            StartCoroutine(LoadHotFixAssembly());
        }
        IEnumerator LoadHotFixAssembly()
        {
            //新建一个程序域，用于管理相关资源
            _HotEnterMain = new AppDomain();
            Debug.Log("AppDomain 初始化");
            WWW www = new WWW("file://" + Application.persistentDataPath + "/ExcelData.dll");
            while (!www.isDone)
            {
                yield return null;
            }
            if (!string.IsNullOrEmpty(www.error))
            {
                SystemHelp._Instance.DebugError(www.error);
                Debug.Log("ExcelData加载出错");
                // A missing or unreadable DLL ends the coroutine here, so the hotfix entry,
                // AppMain and the click effect manager never start.
                yield break;
            }
            //加载完成，读取字节 = 数据流
            byte[] dll = www.bytes;
            www.Dispose();
            // ExcelData goes into the normal CLR rather than the interpreted domain.
            Assembly.Load(dll);
            //加载热更DLL
            www = new WWW("file://" + Application.persistentDataPath + "/HotFix_Project.dll");
            //等待把dll下载完成
            while (!www.isDone)
            {
                yield return null;
            }
            if (!string.IsNullOrEmpty(www.error))
            {
                SystemHelp._Instance.DebugError(www.error);
                Debug.Log("HotFix_Project加载出错");
                yield break;
            }
            //加载完成，读取字节 = 数据流
            byte[] dll1 = www.bytes;
            www.Dispose();
            //加载pdb文件  pdb文件缓存了编译时输出的调试信息，像单步执行，查看堆栈  可以不加载
            www = new WWW("file://" + Application.persistentDataPath + "/HotFix_Project.pdb");
            while (!www.isDone)
            {
                yield return null;
            }
            if (!string.IsNullOrEmpty(www.error))
            {
                // A PDB load failure is only logged, and loading continues.
                SystemHelp._Instance.DebugError(www.error);
            }
            //加载完成，读取字节
            byte[] pdb = www.bytes;
            www.Dispose();
            //转为数据流
            fs = new MemoryStream(dll1);
            p = new MemoryStream(pdb);
            p = null;
            //加载程序集
            _HotEnterMain.LoadAssembly(fs, null, null);
            
            #region 通过程序域运行热更程序入口函数    Start刚启动执行的代码--下同
            // Adding the component runs its Awake on this active object, so HotFixHelp._Instance
            // is set before the hotfix entry can use it.
            HotFixHelp help = gameObject.AddComponent<HotFixHelp>();
            if (Debug.isDebugBuild)
                _HotEnterMain.DebugService.StartDebugService(56000);   // 开启调试（仅开发版）
            // Registration must precede the entry call, since hotfix code may pass delegates or
            // attach components as soon as it starts.
            InitializeILRuntime();    // 开启热更新    HotReload
            OnHotFixLoaded();         //  程序域运行热更程序入口函数 
            #endregion
            
            // These are added only after the hotfix entry has returned.
            AppMain appMain = gameObject.AddComponent<AppMain>();
            ScreenClickEffectManager clickman = gameObject.AddComponent<ScreenClickEffectManager>();
        }
        /// <summary>
        /// 初始化ILRuntime的CLR绑定
        /// </summary>
        private void InitializeILRuntime()
        {
            //注册适配器跨域继承适配器，继承第三方的，主动调第三方的，被动调热更内部的
            _HotEnterMain.RegisterCrossBindingAdaptor(new MonoBehaviourAdapter());
            // This and the MonoBehaviourAdapter registration above let hotfix classes derive from
            // those CLR types. The MonoBehaviour adaptor is the component that the AddComponent
            // redirection attaches.
            _HotEnterMain.RegisterCrossBindingAdaptor(new CoroutineAdapter());
            
            //委托代理注册  //有参数的委托代理方法抽出去   //无参数的委托代理方法内部调用   注册过不用再注册
            _HotEnterMain.DelegateManager.RegisterMethodDelegate<ProtocolBytes>();
            // Each RegisterMethodDelegate makes the matching Action type usable across the
            // boundary. The convertors below cast to these types; for example, Action<Msg> here
            // backs the ClientEvent.DelMsgHandler convertor.
            _HotEnterMain.DelegateManager.RegisterMethodDelegate<Msg>();
            _HotEnterMain.DelegateManager.RegisterMethodDelegate<EventCallback0>();
            _HotEnterMain.DelegateManager.RegisterMethodDelegate<EventCallback1>();
            _HotEnterMain.DelegateManager.RegisterMethodDelegate<EventContext>();
            _HotEnterMain.DelegateManager.RegisterMethodDelegate<int,GObject>();
            // Registers Func<bool>, so hotfix lambdas returning bool can be handed to native code.
            _HotEnterMain.DelegateManager.RegisterFunctionDelegate<bool>();

            //参数中有委托代理须长提前注册
            //Fairygui委托适配（因为把委托的方法放在热更里，所以需要对委托进行拓展，重写）  
            DelegateEventCallBack0();
            // Convertors turn a hotfix delegate, seen natively as an Action, into the named
            // delegate type a native API expects. Without one, a hotfix method cannot be passed
            // where, for example, EventCallback1 is required.
            DelegateEventCallBack1();
            //底层网络函数委托
            DelegateProtocolBytes();
            DelegateMsg();
            //列表项渲染委托
            DelegateRenderer();

            //clr方法重定向
            SetupCLRRedirection();//AddCompnent
            // Redirections replace generic GameObject.AddComponent<T> and GetComponent<T>, when
            // called from hotfix code, with the static handlers below.
            SetupCLRRedirection2();
        }
        /// <summary>
        /// 底层网络函数委托
        /// </summary>
        private void DelegateProtocolBytes()
        {
            _HotEnterMain.DelegateManager.RegisterDelegateConvertor<MsgDistribution.Delegate>(action =>
            {
                // The wrapper holds the hotfix Action and forwards each ProtocolBytes argument, so
                // MsgDistribution can store and invoke it like any native delegate.
                return new MsgDistribution.Delegate((ProtocolBytes ProtocolBytes) =>
                {
                    ((Action<ProtocolBytes>) action)(ProtocolBytes);
                });
            });
        }
        private void DelegateMsg()
        {
            _HotEnterMain.DelegateManager.RegisterDelegateConvertor<ClientEvent.DelMsgHandler>(action =>
            {
                // Lets hotfix methods be passed to ClientEvent.AddListener; each Msg is forwarded
                // unchanged.
                return new ClientEvent.DelMsgHandler((Msg Msg) =>
                {
                    ((Action<Msg>)action)(Msg);
                });
            });
        }
        /// <summary>
        /// Fairygui委托适配（因为把委托的方法放在热更里，所以需要对委托进行拓展，重写）
        /// </summary>
        private void DelegateEventCallBack0()
        {
            _HotEnterMain.DelegateManager.RegisterDelegateConvertor<EventCallback0>(act =>
            {
                // EventCallback0 has no parameters, so the wrapper casts to plain Action and just
                // calls it.
                return new EventCallback0(() =>
                {
                    ((Action)act)();
                });
            });
        }
        private void DelegateEventCallBack1()
        {
            _HotEnterMain.DelegateManager.RegisterDelegateConvertor<EventCallback1>(action =>
            {
                // The FairyGUI event context is handed to the hotfix Action<EventContext>
                // registered above.
                return new EventCallback1((context) =>
                {
                    ((Action<EventContext>) action)(context);
                });
            });
        }
        private void DelegateRenderer()
        {
            _HotEnterMain.DelegateManager.RegisterDelegateConvertor<ListItemRenderer>(action =>
            {
                // Wraps a hotfix method as a FairyGUI list item renderer, forwarding the item
                // index and its GObject.
                return new ListItemRenderer((index,item) =>
                {
                    ((Action< int, GObject >) action)(index,item);
                });
            });
        }

        /// <summary>
        /// 程序域运行热更程序入口函数   调用RegistHotMain类  Initialize静态方法
        /// </summary>
        private void OnHotFixLoaded()
        {
            // Calls the static Initialize of RegistHotMain, passing this GameObject as its single
            // argument.
            _HotEnterMain.Invoke("HotFix_Project.RegistHotMain", "Initialize", null, gameObject);
        }
        /// <summary>
        /// 传字符串开启方法    单例外部调用
        /// </summary>
        /// <param name="className"></param>
        /// <param name="methName"></param>
        public void HotStartMeth(string className, string methName)
        {
            // The named method must be static and take no parameters, since no instance and no
            // arguments are passed.
            _HotEnterMain.Invoke("HotFix_Project."+className, methName, null, null);
        }
        /// <summary>
        /// 获取type   单例外部调用
        /// </summary>
        /// <param name="className"></param>
        public IType HotClass(string className)
        {
            // Looks the type up by its full name in the domain's loaded types.
            return _HotEnterMain.LoadedTypes["HotFix_Project." + className];
        }
        /// <summary>
        /// 获取方法    单例外部调用
        /// </summary>
        public IMethod HotMethByClass(IType type, string meth,int count)
        {
            // count is the parameter count, used to choose among overloads.
            return type.GetMethod(meth, count);
        }
        /// <summary>
        /// 实例化      单例外部调用
        /// </summary>
        /// <param name="className"></param>
        public object HotInistClass(string className)
        {
            return _HotEnterMain.Instantiate("HotFix_Project." + className);
        }
        /// <summary>
        /// 设置CLR方法重定向
        /// </summary>
        //AddComponent     addcomponent  mono类要 使用脚本则需重定向   __esp 入栈弹栈  反射 __intp执行解释器
        //可以任意重置，  但 重置要合理  比如 不可让unity原有的addcomponents脚本失效
        unsafe void SetupCLRRedirection()
        {
            var typeofGameObject = typeof(GameObject);
            // Only the generic AddComponent with one type parameter is redirected; the non-generic
            // AddComponent(Type) keeps its normal behaviour.
            foreach (var m in typeofGameObject.GetMethods())//获取方法
            {
                if (m.Name == "AddComponent" && m.GetGenericArguments().Length == 1)//如果反射过来的方法是AddComponent 并且泛型参数为1个，那就是我要重定向的方法
                {
                    //重定向AddComponent方法，调用自己的方法
                    _HotEnterMain.RegisterCLRMethodRedirection(m, AddComponent);//把自己的AddComponent方法替换掉
                }
            }
        }
        unsafe void SetupCLRRedirection2()
        {
            var typeofGameObject = typeof(GameObject);
            foreach (var m in typeofGameObject.GetMethods())//获取方法
            {
                // Same scan for generic GetComponent<T>; other overloads are left alone.
                if (m.Name == "GetComponent" && m.GetGenericArguments().Length == 1)//如果反射过来的方法是GetComponent 并且泛型参数为1个，那就是我要重定向的方法
                {
                    //GetComponent方法替换自带方法
                    _HotEnterMain.RegisterCLRMethodRedirection(m, GetComponent);
                }
            }
        }
        //除了保证mono类可以挂热更跳转类，还得方便的与组件进行交互，要重定向GetComponent方法
        MonoBehaviourAdapter.Adaptor GetComponent(ILType type)  //用类型返回  
        {   
            // Returns the first MonoBehaviour adaptor on this object whose hotfix instance is of
            // exactly the given type, or null if none matches.
            foreach (var ety in base.GetComponents<MonoBehaviourAdapter.Adaptor>())  
            {//遍历组件  获取组件中Adaptor适配器
                if (ety.ILInstance != null && ety.ILInstance.Type == type)//如果 适配器不为空，  适配器.热更脚本实例.类型=类型
                {
                    return ety;  //返回Adaptor适配器
                }
            }
            return null;
        }
        static unsafe StackObject* AddComponent(ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            AppDomain __domain = __intp.AppDomain;
            // For AddComponent<T>() the only stack entry is the receiving GameObject, one slot
            // below the stack pointer. That slot is freed and the result is later pushed into it.
            StackObject* ptr_of_this_method = __esp - 1; //AddComponent()   只有1个参数

            //这个参数是调用AddComponent的GameObject实例
            GameObject instance= StackObject.ToObject(ptr_of_this_method, __domain, __mStack) as GameObject;  

            if (instance == null)
                throw new System.NullReferenceException();
            __intp.Free(ptr_of_this_method);

            IType[] genericArguments = __method.GenericArguments; // 泛型
            if (genericArguments != null && genericArguments.Length == 1)  //如果有泛型并且只有一个
            {
                var type = genericArguments[0];
                object res;
               
                // Native component types go straight to Unity. Hotfix types cannot be attached
                // directly, so an adaptor component stands in for them.
                if (type is CLRType)    //判断type来的是什么类型
                {
                    //CLR类型，直接添加
                    res = instance.AddComponent(type.TypeForCLR);  
                }
                else
                {
                    //热更里的类型
                    //来的是热更里类型，添加适配器动态执行mono热更脚本

                    ILTypeInstance ilInstance = new ILTypeInstance(type as   //new ILTypeInstance 类型
                        ILType, false);//手动创建一次实例，不通用new        type 类型
                    // The adaptor and the hotfix instance point to each other, so Unity callbacks
                    // on the adaptor reach the hotfix object and either side can be recovered from
                    // the other.
                    MonoBehaviourAdapter.Adaptor comp =
                        (MonoBehaviourAdapter.Adaptor) instance.AddComponent<MonoBehaviourAdapter.Adaptor>();
                    
                    comp.ILInstance = ilInstance;
                    comp.AppDomain = __domain;
                    ilInstance.CLRInstance = comp;
                   
                    // Hotfix code receives its own instance rather than the adaptor, so the result
                    // casts to the requested hotfix type.
                    res = comp.ILInstance;
                    
                    //动态挂载进去时候，不会走构造函数，而是各种挂载函数，所以要手动走构造函数
                    comp.Awake();
                    // OnEnable follows Awake, matching Unity's order for a newly added enabled
                    // component.
                    comp.OnEnable();
                }


               //推栈最后返回的结果
                return ILIntepreter.PushObject(ptr_of_this_method, __mStack, res);
            }
            return __esp;
        }
        static unsafe StackObject* GetComponent(ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            AppDomain __domain = __intp.AppDomain;
            // Same stack layout as AddComponent: the GameObject sits one slot below __esp, and the
            // found component replaces it.
            StackObject* ptr_of_this_method = __esp - 1; //GetComponent()   只有1个参数

            //这个参数是调用GetComponent的GameObject实例
            GameObject instance= StackObject.ToObject(ptr_of_this_method, __domain, __mStack) as GameObject;  
            if (instance == null)
                throw new System.NullReferenceException();
            __intp.Free(ptr_of_this_method);

            IType[] genericArguments = __method.GenericArguments; // 泛型
            if (genericArguments != null && genericArguments.Length == 1)  //如果有泛型并且只有一个
            {
                var type = genericArguments[0];
                object res = null;
               
                if (type is CLRType)    //判断type来的是什么类型
                {
                    //CLR类型，直接获取
                    res = instance.GetComponent(type.TypeForCLR);  
                }
                else
                {
                    // Hotfix components are found by scanning adaptors for an instance of exactly
                    // this type. A base or derived type does not match, and the first match wins.
                    foreach (var item in instance.GetComponents<MonoBehaviourAdapter.Adaptor>())
                    {
                        if (item.ILInstance!=null && item.ILInstance.Type==type)
                        {
                            res =  item.ILInstance;
                            break;
                        }
                    }
                }

                //推栈最后返回的结果
                return ILIntepreter.PushObject(ptr_of_this_method, __mStack, res,false);
            }
            return __esp;
        }
    }
