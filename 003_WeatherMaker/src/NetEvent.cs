/*
 * A scene component that stores itself in the static _Instant during Awake, so calls through
 * _Instant work only after that Awake has run. Its methods turn arguments into a ProtocolBytes,
 * one length-prefixed string per argument. They pass it to NetMgr._SrvConn, optionally with a
 * callback keyed by the first string.
 */
using MELNOTIX;
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using XLua;

/// <summary>
/// 网络管理
/// </summary>
[Hotfix(HotfixFlag.Stateless)]
public class NetEvent : MonoBehaviour
{
    public static NetEvent _Instant;
    private void Awake()
    {
        _Instant = this;
    }
    /// <summary>
    /// 发送数据
    /// </summary>
    /// <param name="datas">第一个为协议名</param>
    [LuaCallCSharp(GenFlag.No)]
    public void SendData(params object[] datas)
    {
        ProtocolBytes protocolBytes = new ProtocolBytes();
        for (int i = 0; i < datas.Length; i++)
        {
            // Both branches do the same thing: every value goes out as its ToString text, so 1 is
            // sent as "1". A null element throws at GetType.
            if (datas[i].GetType() == typeof(string))
            {
                protocolBytes.AddString(datas[i].ToString());
                SystemHelp._Instance.DebugProNameMessage("发送协议名{0}内容{1}", datas[0].ToString(), datas[i].ToString());
            }
            else
            {
                protocolBytes.AddString(datas[i].ToString());
                SystemHelp._Instance.DebugProNameMessage("发送协议名{0}内容{1}", datas[0].ToString(), datas[i].ToString());
            }
        }
        NetMgr._SrvConn.Send(protocolBytes);
    }

    //匹配字符类型使用
    private bool IsNumeric(string value)
    {
        // Matches an optional sign, digits, an optional dot and more digits. "-1.5" and ".5"
        // match, and so does an empty string.
        return Regex.IsMatch(value, @"^[+-]?\d*[.]?\d*$");
    }


    /// <summary>
    /// 发送带回调的
    /// </summary>
    /// <param name="cb"></param>
    /// <param name="datas"></param>
    [LuaCallCSharp(GenFlag.No)]
    public void SendDataM(MsgDistribution.Delegate cb, params object[] datas)
    {
        ProtocolBytes protocolBytes = new ProtocolBytes();
        string cbName;
        for (int i = 0; i < datas.Length; i++)
        {
            protocolBytes.AddString(datas[i].ToString());
            SystemHelp._Instance.DebugProNameMessage("发送协议名{0}内容{1}", datas[0].ToString(), datas[i].ToString());
        }
        // cbName is datas[0] as text, so the reply must carry the same name.
        cbName = protocolBytes.GetName();
        NetMgr._SrvConn.Send(protocolBytes, cbName, cb);
    }

    public void SendProData(MsgDistribution.Delegate cb, ProtocolBytes protocol)
    {
        NetMgr._SrvConn.Send(protocol, cb);
    }
    /// <summary>
    /// 发送协议数据
    /// </summary>
    /// <param name="protocol"></param>
    public void SendDataP(ProtocolBytes protocol)
    {
        NetMgr._SrvConn.Send(protocol);
    }
}
