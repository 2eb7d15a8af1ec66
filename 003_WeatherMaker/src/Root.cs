/*
 * Root holds process-wide configuration and session state in static fields that other classes,
 * including SDKManager, read and write directly. On Awake it registers itself as the shared
 * instance and survives scene loads. It then chooses resource addresses by the application
 * identifier, blocks while the stop-info list downloads, and, when the network is available,
 * starts a coroutine that downloads the route list. Route entries are "host:port" strings;
 * GetRoutePort takes the first one, and UpdateRoutePort steps through them on each call and
 * fetches the list again synchronously when it runs out or is empty. The static quit helpers log
 * out through NetMgr before quitting, except QuitGameNoNet.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using FairyGUI;
using System.IO;
using System.Text;
using XLua;
using System;
using System.Net.Sockets;
using System.Threading;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using UnityEngine.UI;
using LitJson;

[XLua.Hotfix]
public class Root : MonoBehaviour
{
    /// <summary>
    /// Set only by the first Root to wake; a later instance leaves it unchanged but still runs the
    /// rest of Awake and overwrites the shared statics.
    /// </summary>
    public static Root _Instance;
    public static string _Version = "0.0.1";
    public static string _PackageName = "com.example.battlef.self";
    public static string _PlayerId = "";
    public static string _Account = "";
    public static string _Pw = "";
    public static string _NickName = "";
    //网络连接Id
    public static int _ServerConnectId = 0;
    //是否重连
    public static bool _IsReconnect = false;
    public static int _HeatBeatOutTimeNum = 2;
    public static string _Host = "127.0.0.1";
    public static string _IsWin;//win 环境切换 1:win;2:安卓
    public static bool _IsAndroid = false;
    public static bool _IsBackground = false;
    //当前通道id
    public static int _CurrentChannelId = 0;
    public static int _RegistPort;
    public static int _LoginPort;
    //代理通道端口
    public static int _GateChannelId = 2;
    public static int _RegisterChannelId = 3;
    public static int _GameChannelId = 5;
    /// <summary>
    /// Port for the server connection; GetRoutePort and UpdateRoutePort overwrite it with the part
    /// after ':' of a route entry.
    /// </summary>
    public static int _RoutePort = 6800;
    public static int _LoginZonePort;
    public static int _SelectGameChannelId = -1;
    public static string LOCAL_RES_PATH = "";
    public static string SERVER_RES_URL = "";
    public static string SERVER_RES_URL_VER = "";
    public static string SERVER_RES_URL_APK = "";
    //剧情本地文件地址
    public static string STORY_LOCAL_RES_PATH = "";
    //剧情服务器地址
    public static string STORY_SERVER_PATH = "";
    public static string SERVER_RotuePort_URL="";
    public static string SERVER_STOPINFO_URL = "";
    /// <summary>
    /// Null until a route fetch succeeds; each entry is read as "host:port".
    /// </summary>
    public static string[] RoutePort;
    /// <summary>
    /// CallStopInfo replaces the whole array with however many fields the server returns, so after
    /// a successful fetch its length is not necessarily three.
    /// </summary>
    public static string[] StopInfo = new string[3];
    /// <summary>
    /// Index of the next RoutePort entry for UpdateRoutePort, which advances it after each use and
    /// resets it to 0 whenever the list is fetched again.
    /// </summary>
    public static int CurrentRouteIndex = 0;
    private Coroutine _CRouteList;

    public static bool _IsShowFriend = true;

    public static string _PackageType = "";
    public static string _AppCode = "";
    /// <summary>
    /// When 0, the route methods keep a fixed host and take only the port from the entry; any other
    /// value takes both host and port from the entry.
    /// </summary>
    public static int IsTest = 1;

    public static int _OnLineTimeCount = 0;

    public static bool _IsQuiting = false;

    public static string chaotuuid = "";
    public static string chaotutoken = "";

    public static int age = 0;

    public static bool isQuickSwich = false;

    public static string _ChannelId = "-1";

    public static bool _ISQuck = false;

    public static string quickUsername = "";

    public static int _IsSDKInit = 0;

    public static int _IsSDKSelect = 0;

    public static string _ApkUrl = "";

    public static string _Msg4399 = "";
    [LuaCallCSharp(GenFlag.No)]
    void Awake()
    {
        ///单例模式
        if (_Instance == null)
        {
            _Instance = this;
        }
        // Starts at "-1" on each Awake; SDKManager sets it to "0" when a login result arrives.
        _ChannelId = "-1";

        Application.targetFrameRate = 60;

        _IsQuiting = false;

        _Host = "203.0.113.10";

        //win 环境切换 1:win;2:安卓
        _IsWin = "ANDROID";
        _IsAndroid = true;
        _Host = "203.0.113.10";
        ///加载本地资源配置（根据域名）
        LOCAL_RES_PATH = Application.persistentDataPath + "/";
        //剧情本地资源地址
        STORY_LOCAL_RES_PATH = Application.persistentDataPath + "/";
        // Keeps this object, and the static instance that points to it, alive across scene loads.
        DontDestroyOnLoad(gameObject);

        //剧情服务器路径
        STORY_SERVER_PATH = "https://cdn.example/StoreTxt/";

        // The build settings supply version and identifier, replacing the field initializers; the
        // identifier selects the branch below.
        _Version = UnityEngine.Application.version;
        _PackageName = UnityEngine.Application.identifier;
        //注意打包版本
        switch (_PackageName)
        {
            // Both branches set the same resource addresses; they differ only in _IsShowFriend and
            // in _PackageType, which only the default branch sets.
            case "com.example.battlef":
                SERVER_RES_URL = "https://cdn.example/BFluffy/";
                SERVER_RES_URL_VER = "https://cdn.example/BFluffy/vdwjh.txt";
                SERVER_RotuePort_URL = "https://cdn.example/BFluffy/RoutePort.txt";
                SERVER_STOPINFO_URL= "https://cdn.example/BFluffy/stopinfo.txt";
                SERVER_RES_URL_APK= "https://cdn.example/BFluffy/apkurl.txt";

                _IsShowFriend = true;
                Debug.Log("删档测试2");
                break;
            default:
                SERVER_RES_URL = "https://cdn.example/BFluffy/";
                SERVER_RES_URL_VER = "https://cdn.example/BFluffy/vdwjh.txt";
                SERVER_RotuePort_URL = "https://cdn.example/BFluffy/RoutePort.txt";
                SERVER_STOPINFO_URL = "https://cdn.example/BFluffy/stopinfo.txt";
                SERVER_RES_URL_APK = "https://cdn.example/BFluffy/apkurl.txt";
                _IsShowFriend = false;
                _PackageType = "Self";
                Debug.Log("默认测试");
                break;
        }

        // Runs synchronously on the main thread, so Awake waits until the stop-info response
        // arrives. A failed request only leaves StopInfo as it was, so the route fetch below still runs.
        CallStopInfo();
        // With no network the route list is not requested here, so RoutePort stays null until
        // UpdateRoutePort fetches it.
        if (NetTips.NetAvailable)
        {
            SynCallRoutePort();
        }

    }

    [LuaCallCSharp(GenFlag.No)]
    void Start()
    {

    }

    /// <summary>
    /// Blocking HTTP GET that reads the whole body as UTF-8, logs it and returns it; request
    /// exceptions pass to the caller.
    /// </summary>
    public string Get(string url)
    {
        System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
        System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)request.GetResponse();
        System.IO.StreamReader reader = new System.IO.StreamReader(response.GetResponseStream(), Encoding.UTF8);
        string retString = reader.ReadToEnd();
        reader.Close();
        Debug.Log(retString);
        return retString;
    }

    [LuaCallCSharp(GenFlag.No)]
    void Update()
    {

    }
    /// <summary>
    /// The three packages must be added before any UI is created from them. The loader extension
    /// makes every GLoader an MELNOTIXLoader.
    /// </summary>
    [LuaCallCSharp(GenFlag.No)]
    public static void FUIRoot()
    {
        // Each bundle is loaded through ABLoad's shared instance, so that instance must exist
        // before FUIRoot runs.
        UIPackage.AddPackage(ABLoad._Instance.LoadUIAssetBundle("common_ui"));
        UIPackage.AddPackage(ABLoad._Instance.LoadUIAssetBundle("sounds_ui"));
        UIPackage.AddPackage(ABLoad._Instance.LoadUIAssetBundle("movieclips_ui"));

        UIConfig.defaultFont = "Font/SimHei";
        // Registers the loaded font under the name "yizhiqingshu" so UI text can refer to it by
        // that name.
        FontManager.RegisterFont(FontManager.GetFont("Font/yizhiqingshu"), "yizhiqingshu");


        UIObjectFactory.SetLoaderExtension(typeof(MELNOTIXLoader));
    }
    [LuaCallCSharp(GenFlag.No)]
    public void AddHotFixEnter()
    {
        //热更新
        if (this.gameObject.GetComponent<HotFixEnter>() == null)
        {
            // The component is added only once; repeated calls keep the existing one.
            this.gameObject.AddComponent<HotFixEnter>();
        }
    }

    public void SynCallRoutePort()
    {
        // Runs asynchronously, so _Host and _RoutePort still hold their defaults until the
        // download finishes.
        StartCoroutine(GetRoutePort(SERVER_RotuePort_URL));
    }

    IEnumerator GetRoutePort(string url)
    {
        UnityWebRequest request = UnityWebRequest.Get(url);
        yield return request.SendWebRequest();
        string result = request.downloadHandler.text;
        // A failed request or an empty list leaves RoutePort as it was; UpdateRoutePort fetches it again.
        if (request.error != null || result == "")
        {
            yield break;
        }

        RoutePort = SystemHelp._Instance.SplitString(result, ";");

        // Restarts at the first entry because the list has just been replaced.
        CurrentRouteIndex = 0;

        if (RoutePort.Length > 0)
        {
            if (IsTest == 0)
            {
                _Host = "203.0.113.10";
            }
            else
            {
                // For an entry "h:6800", Split(':') gives host "h" here and port 6800 below.
                _Host = RoutePort[CurrentRouteIndex].Split(':')[0];
            }
            // int.Parse throws on a non-numeric or missing port, which ends the coroutine.
            _RoutePort = int.Parse(RoutePort[CurrentRouteIndex].Split(':')[1]);
        }
    }

    /// <summary>
    /// Unlike CallStopInfo it catches nothing, so a failed request throws out to UpdateRoutePort's
    /// caller.
    /// </summary>
    public void CallRoutePort()
    {
        string str = Get(SERVER_RotuePort_URL);
        RoutePort = SystemHelp._Instance.SplitString(str, ";");
    }

    /// <summary>
    /// Blocks the calling thread; a WebException is only logged and leaves StopInfo as it was.
    /// </summary>
    public void CallStopInfo()
    {
        try
        {
            string str = Get(SERVER_STOPINFO_URL);
            StopInfo = SystemHelp._Instance.SplitString(str, ";");
        }
        catch (WebException e)
        {
            Debug.LogWarning(e.Message);
        }
    }

    /// <summary>
    /// Each call applies one entry and moves past it. With two entries and index 0, successive
    /// calls use entry 0, then entry 1; on the third call the index is 2, greater than the last
    /// index 1, so the list is fetched again and entry 0 is used.
    /// </summary>
    public void UpdateRoutePort()
    {
        if (RoutePort != null && RoutePort.Length > 0)
        {
            Debug.Log("现在申请的端口id" + CurrentRouteIndex + "列表长度" + (RoutePort.Length - 1));
            // After the refetch, index 0 is used even if the new list has a different length.
            if (CurrentRouteIndex > RoutePort.Length - 1)
            {
                Debug.Log("相等了哈");
                CurrentRouteIndex = 0;
                CallRoutePort();
            }
            if (IsTest == 0)
            {
                _Host = "203.0.113.10";
            }
            else
            {
                _Host = RoutePort[CurrentRouteIndex].Split(':')[0];
            }
            _RoutePort = int.Parse(RoutePort[CurrentRouteIndex].Split(':')[1]);
            CurrentRouteIndex += 1;
        }
        else
        {
            // With no list loaded yet, the list is fetched synchronously and its first entry is
            // used.
            CurrentRouteIndex = 0;
            CallRoutePort();
            if (IsTest == 0)
            {
                _Host = "203.0.113.10";
            }
            else
            {
                _Host = RoutePort[CurrentRouteIndex].Split(':')[0];
            }
            _RoutePort = int.Parse(RoutePort[CurrentRouteIndex].Split(':')[1]);
            CurrentRouteIndex += 1;
        }
    }
    /// <summary>
    /// 退出游戏
    /// </summary>
    public static void QuitGame()
    {
        NetMgr._SrvConn.LogOut();
        SystemHelp._Instance.DebugLog("开始退出游戏");
        // Blocks the main thread for 10 ms between the logout request and the quit.
        Thread.Sleep(10);
        Application.Quit();
    }
    /// <summary>
    /// 退出游戏
    /// </summary>
    public static void QuitGameNoNet()
    {

        SystemHelp._Instance.DebugLog("开始退出游戏");
        Thread.Sleep(10);
        Application.Quit();
    }
    /// <summary>
    /// 退出网络
    /// </summary>
    public static void QuitNetConn()
    {
        NetMgr._SrvConn.LogOut();
    }
    /// <summary>
    /// 重连回登录界面
    /// </summary>
    public static void ReturnLoginPanel()
    {
        NetMgr._SrvConn.LogOut();
    }
    /// <summary>
    /// The protocol argument is not read; receiving the message alone quits the application.
    /// </summary>
    public static void BackQuitGame(ProtocolBytes protocolBytes)
    {
        SystemHelp._Instance.DebugLog("接收到退出游戏");
        Application.Quit();
    }

    /// <summary>
    /// 程序退出
    /// </summary>
    void OnApplicationQuit()
    {
        // The quitting flag is set before SDKManager's Exit, which picks the native exit method by
        // Root._ISQuck.
        _IsQuiting = true;
        SDKManager._Instance.Exit();
    }

    void OnApplicationPause(bool pause)
    {
        // True while the application is paused in the background, false once it resumes.
        _IsBackground = pause;
        SystemHelp._Instance.DebugWarning("是否游戏切后台:" + pause);

    }

    void OnApplicationFocus(bool focus)
    {
        SystemHelp._Instance.DebugWarning("是否焦点游戏:" + focus);

    }




}
