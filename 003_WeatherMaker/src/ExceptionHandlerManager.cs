/*
 * Hooks Unity's log callback so every error or exception cuts the network connection, shows an
 * exception panel, freezes game time and, by default, quits. Each distinct combination of type,
 * message and stack is listed on the panel once, along with tag codes for any configured
 * substrings it contains.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class ExceptionHandlerManager : MonoBehaviour
{
    /// <summary>
    /// 是否监听异常
    /// </summary>
    public bool IsHandler;
    /// <summary>
    /// 当异常发生时   关闭程序
    /// </summary>
    public bool IsQuitWhenException = true;
    //是否显示异常描述
    public bool isShowTip = true;
    private string LogPath;
    private string BugExePath;
    private GameObject go;
    //已显示过的异常
    private List<string> _HaveTip=new List<string>();
    [Serializable]
    public struct ECore
    {
        public int id;
        public string tip;
    }
    public   List<ECore> _Tips = new List<ECore>();
    public   static Dictionary<int , string> _Tips2 = new Dictionary<int, string>();

    private void Awake()
    {
        // The callback is registered only if IsHandler is already set when Awake runs; OnDestroy
        // clears it either way.
        if (IsHandler)
            Application.RegisterLogCallback(Handler);  //添加监听，捕获异常
    }
    private void OnDestroy()
    {
        Application.RegisterLogCallback(null);
    }

    private void Handler(string logString, string stackTrace, LogType type)
    {
        if (type == LogType.Exception || type == LogType.Error)        //异常类型   报错   崩溃
        {
            //当报错断开网络连接
            Root.QuitNetConn();
            if (go == null)
                go = Instantiate(Resources.Load("Prefabs/ExceptionPanel")) as GameObject;   //生成错误预制
            // Repeats skip the panel entry but still pause time and may quit below.
            if (!_HaveTip.Contains(type + logString + stackTrace))
            {
                SetTip(logString);  //错误类型检测
                if (isShowTip)  //错误显示
                    go.GetComponent<ExceptionPanel>().SetListItem(
                        "错误提示：" + "[type]:" + type.ToString() + "\r\n" + "[exception message]:" + logString + "\r\n" + "[stack trace]:" + stackTrace + "\r\n");
                
                _HaveTip.Add(type + logString + stackTrace);
            }
            Time.timeScale = 0;
            if (IsQuitWhenException)  //关闭程序  此处用于报错处理  使用quit
                Root.QuitGame();
        }
    }

    private void SetTip(string msg)
    {
        string str = "";
        for (int i = 0; i < _Tips.Count; i++)
        {
            // Empty tips are skipped, because every string contains the empty string.
            if (msg.Contains(_Tips[i].tip)&&_Tips[i].tip!="")
            {
                // This is string concatenation, not addition: id 3 yields "[40013]".
                str += "["+4001 + _Tips[i].id + "]";
            
            }
        }
        
        if (_Tips2.Count > 0)
        {
            foreach (var item in _Tips2)
            {
                if (msg.Contains(item.Value)&&item.Value!="")
                {
                    // Entries in the static _Tips2 map are shared by every instance; key 7 yields
                    // "[50017]".
                    str += "[" + 5001 + item.Key +"]";
                }
            }
        }

        if (str != "")
        {
            go.GetComponent<ExceptionPanel>().SetTip(str);
        }
    }
}
