/*
 * Boots an xLua environment that loads scripts from the persistent data folder, runs the
 * LuaToCSConfig entry script, and keeps delegates to Lua globals so C# code can call into Lua.
 * Awake publishes the instance in _Instance. Start must run before Login or LuaAdd, because their
 * delegates are only bound there.
 */
using System;
using UnityEngine;
using XLua;
using System.IO;

/// <summary>
/// 当指定的附加脚本添加到游戏对象上时，
/// 该游戏对象之为为luaScript对象
/// </summary>

[Hotfix(HotfixFlag.Stateless)]
public class AddLuaScript : MonoBehaviour
{
    private float times;
    private bool ChangeScene = false;
    public static AddLuaScript _Instance;
    LuaGCCollect LuaCollect;
    [CSharpCallLua]
    delegate System.Action LuaGCCollect();
    LuaCTSAccountLogin luaCTSAccountLogin;
    [CSharpCallLua]
    delegate System.Action LuaCTSAccountLogin(String uid, String token, String tp, String channelId);
    Add luaAdd;
    [CSharpCallLua]
    delegate void Add();
    /// <summary>
    /// Static, so every class can reach the one Lua environment that the latest Start call created.
    /// </summary>
    public static LuaEnv luaEnv;
    string LOCAL_LUA_URL;
    private void Awake()
    {
        _Instance = this;
    }
    [XLua.LuaCallCSharp(GenFlag.No)]
    void Start()
    {
        //加载执行lua脚本入口，热修复操作
        LOCAL_LUA_URL = Application.persistentDataPath + "/";
        luaEnv = new LuaEnv();
        // Registered before the first require, so the entry script and everything it requires are
        // read from disk through MyLoader.
        luaEnv.AddLoader(MyLoader);
        luaEnv.DoString("require 'LuaToCSConfig'");
        // The global is read only after the require has run, because the entry script is what
        // defines AddLuaScript, LuaCollect and CTSAccountLogin.
        luaAdd = luaEnv.Global.Get<Add>("AddLuaScript");
        luaAdd();
        LuaCollect = luaEnv.Global.Get<LuaGCCollect>("LuaCollect");
        luaCTSAccountLogin = luaEnv.Global.Get<LuaCTSAccountLogin>("CTSAccountLogin");
    }
    void Update()
    {
        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "LoginScene")
        {
            ChangeScene = true;
            if (ChangeScene == true)
            {
                ChangeScene = false;
            }
        }
    }
    /// <summary>
    /// 登录
    /// </summary>
    /// <param name="uid"></param>
    /// <param name="token"></param>
    /// <param name="type"></param>
    /// <param name="channId"></param>

    public void Login(string uid, string token, string type, string channId)
    {
        // The call is forwarded unchanged to the Lua CTSAccountLogin function. Before Start has
        // run this delegate is still null.
        luaCTSAccountLogin(uid, token, type, channId);
    }

    public void LuaAdd()
    {
        luaAdd();
    }


    /// <summary>
    /// 加载外部lua文件
    /// </summary>
    /// <param name="filePath"></param>
    /// <returns></returns>
    [ReflectionUse]
    byte[] MyLoader(ref string filePath)
    {
            // A require of "LuaToCSConfig" resolves to persistentDataPath/LuaToCSConfig.lua. A
            // missing file makes ReadAllBytes throw.
            byte[] buffer = System.IO.File.ReadAllBytes(LOCAL_LUA_URL + filePath + ".lua");
            return buffer;
    }

    public string _N = "";
}
