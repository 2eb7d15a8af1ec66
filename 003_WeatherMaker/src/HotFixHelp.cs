/*
 * Wraps calls into the hotfix domain held by HotFixEnter._Instance, so every method here depends
 * on that loader having finished. Method calls go to static members of HotFix_Project classes by
 * name. Each property getter instantiates a fresh object of the class, invokes its compiler-named
 * get_ accessor on it and casts the result to the requested type.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ILRuntime.CLR.TypeSystem;
using UnityEngine;
using UnityEngine.Networking;


public class HotFixHelp : MonoBehaviour
{
    /// <summary>
    /// Assigned on Awake; HotFixEnter adds this component before running the hotfix entry.
    /// </summary>
    public static HotFixHelp _Instance;
    void Awake()
    {
        _Instance = this;
    }

    public void GetClassMeth(string className, string methname, params object[]p)
    {
        // Calls a static method, with p supplying its arguments in order.
        HotFixEnter._Instance._HotEnterMain.Invoke("HotFix_Project." + className, methname, null,p);
    }
    public void GetClassMeth2(string className, string methname, ref string s1, ref string s2)
    {
        // The two strings go in as an argument array and are read back from it afterwards. The ref
        // parameters therefore end up holding whatever the array contains after the call, or their
        // original values if nothing changed those slots.
        object[] p = new object []{s1,s2};
        HotFixEnter._Instance._HotEnterMain.Invoke("HotFix_Project." + className, methname, null, p);
        s1 = (string)p[0];
        s2 = (string)p[1];
    }

    #region 属性    获取属性需要实例化成员  初始化类型后 写入属性   所以无参实例化一次  后面参数没赋值   一样则不覆盖  不一样则覆盖
    public int    GetIntPro( string className, string proName)
    {
        // A new instance is made on every call, so the value read is that of a freshly created
        // object, never one already in use. For example, proName "Level" invokes get_Level on it.
        object a = HotFixEnter._Instance._HotEnterMain.Instantiate("HotFix_Project." + className);
        // The cast unboxes, so the getter must return an int exactly. A null result throws
        // NullReferenceException, and another boxed numeric type throws InvalidCastException.
        return (int) HotFixEnter._Instance._HotEnterMain.Invoke("HotFix_Project." + className, "get_" + proName, a, null);
    }
    public string GetStringPro(string className, string proName)
    {
        object a = HotFixEnter._Instance._HotEnterMain.Instantiate("HotFix_Project." + className);
        return (string) HotFixEnter._Instance._HotEnterMain.Invoke("HotFix_Project." + className, "get_" + proName, a, null);
    }
    public float  GetFloatPro( string className, string proName)
    {
        object a = HotFixEnter._Instance._HotEnterMain.Instantiate("HotFix_Project." + className);
        // As with GetIntPro, the boxed result must be a float; a boxed double does not unbox to
        // float.
        return (float) HotFixEnter._Instance._HotEnterMain.Invoke("HotFix_Project." + className, "get_" + proName, a, null);
    }
    public List<int> GetIntLPro(string className, string proName)
    {
        object a = HotFixEnter._Instance._HotEnterMain.Instantiate("HotFix_Project." + className);
        // Reference casts pass null through, so a getter returning null gives null here, while a
        // list of another element type throws.
        return (List<int>) HotFixEnter._Instance._HotEnterMain.Invoke("HotFix_Project." + className, "get_" + proName, a, null);
    }
    public List<string> GetStringLPro(string className, string proName)
    {
        object a = HotFixEnter._Instance._HotEnterMain.Instantiate("HotFix_Project." + className);
        return (List<string>) HotFixEnter._Instance._HotEnterMain.Invoke("HotFix_Project." + className, "get_" + proName, a, null);
    }
    public List<float> GetFloatLPro(string className, string proName)
    {
        object a = HotFixEnter._Instance._HotEnterMain.Instantiate("HotFix_Project." + className);
        return (List<float>) HotFixEnter._Instance._HotEnterMain.Invoke("HotFix_Project." + className, "get_" + proName, a, null);
    }

    //dic
    public Dictionary<int, int> GetDIIPro(string className, string proName)
    {
        object a = HotFixEnter._Instance._HotEnterMain.Instantiate("HotFix_Project." + className);
        // Each dictionary getter needs the exact key and value types named in its return type. For
        // example, a Dictionary<int, long> would not cast to Dictionary<int, int>.
        return (Dictionary<int, int>)HotFixEnter._Instance._HotEnterMain.Invoke("HotFix_Project." + className, "get_" + proName,
            a,null);
    }
    public Dictionary<int, string> GetDISPro(string className, string proName)
    {
        object a = HotFixEnter._Instance._HotEnterMain.Instantiate("HotFix_Project." + className);
        return (Dictionary<int, string>)HotFixEnter._Instance._HotEnterMain.Invoke("HotFix_Project." + className, "get_" + proName,
            a,null);
    }
    public Dictionary<int, float> GetDIFPro(string className, string proName)
    {
        object a = HotFixEnter._Instance._HotEnterMain.Instantiate("HotFix_Project." + className);
        return (Dictionary<int, float>)HotFixEnter._Instance._HotEnterMain.Invoke("HotFix_Project." + className, "get_" + proName,
            a,null);
    }


    public Dictionary<string, string> GetDSSPro(string className, string proName)
    {
        object a = HotFixEnter._Instance._HotEnterMain.Instantiate("HotFix_Project." + className);
        return (Dictionary<string, string>)HotFixEnter._Instance._HotEnterMain.Invoke("HotFix_Project." + className, "get_" + proName, a,null);
    }
    public Dictionary<string, int> GetDSIPro(string className, string proName)
    {
        object a = HotFixEnter._Instance._HotEnterMain.Instantiate("HotFix_Project." + className);
        return (Dictionary<string, int>)HotFixEnter._Instance._HotEnterMain.Invoke("HotFix_Project." + className, "get_" + proName,
            a,null);
    }
    public Dictionary<string, float> GetDSFPro(string className, string proName)
    {
        object a = HotFixEnter._Instance._HotEnterMain.Instantiate("HotFix_Project." + className);
        return (Dictionary<string, float>)HotFixEnter._Instance._HotEnterMain.Invoke("HotFix_Project." + className, "get_" + proName, a, null);
    }
    
    public Dictionary<float, float> GetDFFPro(string className, string proName)
    {
        object a = HotFixEnter._Instance._HotEnterMain.Instantiate("HotFix_Project." + className);
        return (Dictionary<float, float>)HotFixEnter._Instance._HotEnterMain.Invoke("HotFix_Project." + className, "get_" + proName,
            a,null);
    }
    public Dictionary<float, int> GetDFIPro(string className, string proName)
    {
        object a = HotFixEnter._Instance._HotEnterMain.Instantiate("HotFix_Project." + className);
        return (Dictionary<float, int>)HotFixEnter._Instance._HotEnterMain.Invoke("HotFix_Project." + className, "get_" + proName,
            a,null);
    }
    public Dictionary<float, string> GetDFSPro(string className, string proName)
    {
        object a = HotFixEnter._Instance._HotEnterMain.Instantiate("HotFix_Project." + className);
        return (Dictionary<float, string>)HotFixEnter._Instance._HotEnterMain.Invoke("HotFix_Project." + className, "get_" + proName,
            a,null);
    }
    #endregion
}
