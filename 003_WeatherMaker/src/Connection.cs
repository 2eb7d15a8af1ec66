/*
 * Wraps a network manager built for KCPConnection and a heartbeat handler behind one shared
 * instance. Init must run first, since most methods dereference both without checking. Init also
 * hooks OnUpdate so the network ticks every frame, and Clean undoes that. Requests go out through
 * the manager's Invoke, and replies are routed by protocol name to listeners that Update
 * dispatches. Reconnection runs AgainConnect, which drops the socket and resets _Status to None,
 * then AgainReceive, which connects again and sends a Reconnect request. ReconnectBack handles
 * that request's reply, restarting the heartbeat and setting Connected.
 */
using System;
using UnityEngine;
using XLua;
using MELNOTIX;
using System.Net.Sockets;
using System.Threading;
using Debug = UnityEngine.Debug;

/// <summary>
/// 连接管理
/// </summary>
[Hotfix(HotfixFlag.Stateless)]
public class Connection : Singleton<Connection>
{
    /// <summary>
    /// 消息长度
    /// </summary>
    public int _MsgLength { get; private set; }
    /// <summary>
    /// 连接管理器
    /// </summary>
    NetManager m_net;
    /// <summary>
    /// 心跳管理器
    /// </summary>
    HeartBeatHandler m_heartbeat;

    /// <summary>
    /// 收到的数据
    /// </summary>
    public ProtocolBase _Protocol;
    /// <summary>
    /// Seconds accumulated by Update while _IsTips is set. It is reset once it reaches 3 while
    /// disconnected and the network is available.
    /// </summary>
    float times;
    bool _IsTips;
    /// <summary>
    /// 连接状态
    /// </summary>
    public Status _Status = Status.None;
    /// <summary>
    /// 链接状态
    /// </summary>
    public enum Status
    {
        None,
        /// <summary>
        /// 链接状态
        /// </summary>
        Connected,
    }
    public void Init()
    {

        SystemHelp._Instance.DebugLog("实例化了呀");

        //initialize net manager   初始化网络连接管理器
        m_net = new NetManager();
        m_net.Init(typeof(KCPConnection), PACK_HEAD_TYPE.LENGTH_AND_REQUEST);

        //添加刷新
        GlobalEvent.onUpdate.AddListener(OnUpdate);

        //initialize hearbeat handler    初始化心跳信息处理器
        m_heartbeat = new HeartBeatHandler();
        m_heartbeat.Init(m_net);
        m_heartbeat.onTimeout.AddListener(OnHeartBeatTimeout);
    }
    /// <summary>
    /// 开始发送心跳 
    /// </summary>
    [LuaCallCSharp(GenFlag.No)]
    public void HeartStart()
    {
        // Marking Connected here makes AgainReceive ignore further calls until AgainConnect resets
        // the status.
        m_heartbeat.Start();
        _Status = Status.Connected;
        Root._IsReconnect = true;
    }



    /// <summary>
    /// 清理
    /// </summary>
    [LuaCallCSharp(GenFlag.No)]
    public void Clean()
    {

        // Removed before m_net is cleared because OnUpdate calls m_net.Tick without a null check.
        GlobalEvent.onUpdate.RemoveListener(OnUpdate);

        if (m_net != null)
        {
            m_net.Clean();
            m_net = null;
        }
        if (m_heartbeat != null)
        {
            m_heartbeat.onTimeout.RemoveListener(OnHeartBeatTimeout);
            m_heartbeat.Clean();
            m_heartbeat = null;
        }
    }


    /// <summary>
    /// 连接服务器
    /// </summary>
    /// <param name="ip"></param>
    /// <param name="pot"></param>
    [LuaCallCSharp(GenFlag.No)]
    public void ConnectServer(string ip, int pot)
    {
        m_net.Connect(ip, pot);
        SystemHelp._Instance.DebugLog("进行了服务器连接");
    }



    /// <summary>
    /// 开始分配重连接口是否在登录
    /// </summary>
    [LuaCallCSharp(GenFlag.No)]
    public void StartAgainTimer()
    {
        if (m_net != null)
        {
            m_net.InitAgainTimer();
        }
    }



    /// <summary>
    /// 关闭连接
    /// </summary>
    [LuaCallCSharp(GenFlag.No)]
    public void CloseConnect()
    {
        m_net.Close();
    }

    /// <summary>
    /// 关闭连接
    /// </summary>
    public void CloseConnectKcp()
    {
        m_net.ConnectClose();
    }

    [LuaCallCSharp(GenFlag.No)]
    public void CloseSocket()
    {
        //套接字建立后client端和server端都会有一份此套接字的上下文结构uSocket
        m_net.CloseSocket();

    }

    [LuaCallCSharp(GenFlag.No)]
    public void OnHeartBeatTimeout()
    {

    }
    /// <summary>
    /// 断线自动重连
    /// </summary>
    [LuaCallCSharp(GenFlag.No)]
    public void AgainConnect()
    {
        SystemHelp._Instance.DebugLog("客户端进行自动重连");
        CloseSocket();
        m_heartbeat.Stop();
        // The status must be None before the call below, since AgainReceive acts only in that
        // state.
        _Status = Status.None;
        Root._IsReconnect = false;
        NetMgr._SrvConn.AgainReceive();
    }



    /// <summary>
    /// 重连服务器
    /// </summary>
    [LuaCallCSharp(GenFlag.No)]
    private void ReLogin(string ip, int port)
    {
        ConnectServer(ip, port);
    }



    /// <summary>
    /// 退出登录
    /// </summary>
    [LuaCallCSharp(GenFlag.No)]
    private void Logout()
    {
        m_heartbeat.Stop();
        CloseConnect();

    }


    /// <summary>
    /// 刷新
    /// </summary>
    private void OnUpdate()
    {
        m_net.Tick();
    }
    /// <summary>
    /// 重新连接
    /// </summary>
    [LuaCallCSharp(GenFlag.No)]
    public bool Reconnect()
    {
        try
        {
            // An empty player id sends nothing but still returns true. False comes only from an
            // exception while sending.
            if (Root._PlayerId != "")
            {
                // Every argument is sent as a string, and ReconnectBack is registered once under
                // the name Reconnect, which is the first string.
                NetEvent._Instant.SendDataM(ReconnectBack, "Reconnect", Root._PlayerId, Root._Pw, Root._ServerConnectId);
            }
            return true;
        }
        catch (Exception e)
        {
            SystemHelp._Instance.DebugError("[服务器连接失败：]" + e.Message);
            return false;
        }
    }
    /// <summary>
    /// 重新连接回调
    /// </summary>
    private void ReconnectBack(ProtocolBytes protocolBytes)
    {
        int start = 0;
        ProtocolBytes protocol = protocolBytes;
        // The reply holds the protocol name, then the new connection id, then a result code. The
        // name is read only to advance start. A reply too short for an int yields 0 there, which
        // lands in the failure branch.
        protocol.GetString(start, ref start);
        Root._ServerConnectId = protocol.GetInt(start, ref start);
        // The connection id is saved in PlayerPrefs keyed by the player id.
        PlayerPrefs.SetInt(Root._PlayerId, Root._ServerConnectId);
        int result = protocol.GetInt(start, ref start);
        Debug.LogError("重连成功" + result);

        // Only result 1 counts as success. It restarts the heartbeat and tells the server with
        // ReconnectSuccess.
        if (result == 1)
        {
            _IsTips = false;
            HeartStart();
            Root._IsReconnect = true;
            NetEvent._Instant.SendData("ReconnectSuccess", 1);

        }
        else
        {
            SystemHelp._Instance.DebugError("重新登录失败");
        }

    }

    /// <summary>
    /// 监听
    /// </summary>
    [LuaCallCSharp(GenFlag.No)]
    public void AddListener(string cbName, MsgDistribution.Delegate cb)
    {
        if (m_net == null)
        {
            SystemHelp._Instance.DebugNetMessage("m_net null");
        }
        m_net._MsgDist.AddListener(cbName, cb);
    }
    /// <summary>
    /// 删除监听
    /// </summary>
    /// <param name="cbName"></param>
    /// <param name="cb"></param>
    public void RemoveListener(string cbName, MsgDistribution.Delegate cb)
    {
        m_net._MsgDist.DelListenter(cbName, cb);
    }
    /// <summary>
    /// 发送
    /// </summary>
    /// <param name="protocol"></param>
    public void Send(ProtocolBytes protocol)
    {
        m_net.Invoke(protocol);
    }
    /// <summary>

    /// 发送
    /// </summary>
    /// <param name="protocol"></param>
    /// <param name="cbName"></param>
    /// <param name="cb"></param>
    [LuaCallCSharp(GenFlag.No)]
    public void Send(ProtocolBytes protocol, string cbName, MsgDistribution.Delegate cb)
    {
        // The one-time listener is added before sending so it is in place when the reply named
        // cbName is dispatched.
        m_net._MsgDist.AddOnceListener(cbName, cb);
        m_net.Invoke(protocol);
    }
    /// <summary>
    /// 发送
    /// </summary>
    /// <param name="protocol"></param>
    /// <param name="cb"></param>
    [LuaCallCSharp(GenFlag.No)]
    public void Send(ProtocolBytes protocol, MsgDistribution.Delegate cb)
    {
        // The listener name is the protocol's first string, so a request starting with Login waits
        // for a reply named Login.
        string cbName = protocol.GetName();
        Send(protocol, cbName, cb);
    }


    /// <summary>
    /// 轮询消息
    /// </summary>
    [LuaCallCSharp(GenFlag.No)]
    public void Update()
    {
        if (m_heartbeat.TimeOutHeat())//超时了执行
        {
            OnHeartBeatTimeout();
        }
        // Registered callbacks run here, on the thread that calls Update.
        m_net._MsgDist.Update();

        if (_IsTips)
        {
            // Example: with 0.5-second frames, times reaches 3 after six calls. The next
            // qualifying call resets it to 0 before adding that frame's time.
            if (_Status == Status.None && NetTips.NetAvailable && times >= 3)
            {
                times = 0;
            }

            times += Time.deltaTime;
        }
    }
    /// <summary>
    /// 重复接收
    /// </summary>
    [LuaCallCSharp(GenFlag.No)]
    public void AgainReceive()
    {
        if (_Status == Status.None)
        {
            Debug.LogError("进行服务器自动连接");
            ReLogin(Root._Host, Root._RoutePort);
            // Blocks the calling thread for one millisecond between connecting and sending the
            // Reconnect request.
            Thread.Sleep(1);
            Reconnect();
        }
    }
    /// <summary>
    /// 退出登录
    /// </summary>
    [LuaCallCSharp(GenFlag.No)]
    public void LogOut()
    {
        // The Logout message is sent while the connection is still open. Logout() afterwards stops
        // the heartbeat and closes it.
        ProtocolBytes protocol = new ProtocolBytes();
        protocol.AddString("Logout");
        m_net.Invoke(protocol);
        GC.Collect();//手动释放程序
        Logout();
    }
}
