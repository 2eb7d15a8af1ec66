/*
 * Boots the application. Awake keeps this object across scene loads and initializes the Connection
 * singleton. Start records the start time, sets up logging, listens for the server's Logout
 * message and loads LoginScene. Update and FixedUpdate then pump NetMgr and the global events.
 */
using System;
using UnityEngine;
using MELNOTIX;

public class AppMain : MonoBehaviour
{

   
    private System.Timers.Timer Timer;

  
    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        Singleton<Connection>.Instance.Init();
    }

    void Start()
    {
        MELNOTIXTime.DateTimeAppStart = DateTime.Now;
        InitDebuger();
        NetMgr._SrvConn.AddListener("Logout", new MsgDistribution.Delegate(OnLogut));
        // Starts a coroutine on ABLoad, so the scene loads only after the scenes bundle has
        // opened.
        ABLoad._Instance.LoadScence("scenes", "LoginScene");
    }

    void OnLogut(ProtocolBytes protocol)
    {
        //断开连接
        Singleton<Connection>.Instance.OnHeartBeatTimeout();
    }

    void Exit(string reason)
    {
        //结束连接
        Singleton<Connection>.Instance.Clean();
    }


    /// <summary>
    /// 初始化调试工具
    /// </summary>
    void InitDebuger()
    {
        Debuger.Init(Application.persistentDataPath + "/DebugerLog/", new UnityDebugerConsole());
        Debuger.EnableLog = true;
        Debuger.EnableSave = true;
        Debuger.Log("");
    }

    void Update()
    {
      
        NetMgr.Update();
        GlobalEvent.onUpdate.Invoke();


    }
    private void FixedUpdate()
    {
        GlobalEvent.onFixedUpdate.Invoke();
    }
}
