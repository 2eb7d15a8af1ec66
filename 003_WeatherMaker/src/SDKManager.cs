/*
 * SDKManager connects Unity to the Android activity. Most public methods get UnityPlayer's
 * currentActivity and call a Java method by name; several call the Q-prefixed variant when
 * Root._ISQuck is true, and Share, JoinGroup, StartFloating and RemoveFloat do nothing in that
 * case. Native results come back to OnResultRetrun as one '|'-separated string whose first field
 * is a status code. Depending on that code it stores login data in Root's statics, calls global
 * Lua functions through AddLuaScript.luaEnv, makes further native calls or quits. A status 1
 * result has to arrive before status 4 can send a non-empty account login to Lua.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using XLua;

public class SDKManager : MonoBehaviour
{
    /// <summary>
    /// Set to true by status 1 and never reset in this class; IELogin waits on it.
    /// </summary>
    public static bool _SDKTrue = false;

    /// <summary>
    /// Each Awake overwrites it, so the most recently woken SDKManager receives all calls made
    /// through it.
    /// </summary>
    public static SDKManager _Instance { get; private set; }

    void Awake()
    {
        _Instance = this;
    }




    /// <summary>
    /// Example: "1|u|a|b" sets quickUsername to "u", chaotuuid to "a" and chaotutoken to "b", sets
    /// the channel id to "0" and starts the native TapFastAnti check with "a".
    /// </summary>
    public void OnResultRetrun(string arg0)
    {
        Debug.Log("SDK回调：" + arg0);
        //处理逻辑在C#中进行
        string[] Strs = arg0.Split('|');
        // int.Parse throws if the first field is not a number; status 1 needs at least four fields
        // and status 9 at least two, or the indexing throws.
        int status = int.Parse(Strs[0]);
        string s1 = "";
        string s2 = "";
        switch (status)
        {
            case 1:
                _SDKTrue = true;
                s1 = Strs[2];
                s2 = Strs[3];
            
                Root.quickUsername = Strs[1];

                Root.chaotuuid = s1;
                Root.chaotutoken = s2;

                Root._ChannelId = "0";

                TapFastAnti(Root.chaotuuid);
                break;

            case 2:
                break;
            case 3:
                break;
            case 4:
                GetAgeRange();
                // Status 4 asks for the age range, then calls the Lua global CTSAccountLogin with
                // the stored uuid, token, "1", "0" and username; these are empty strings unless a
                // status 1 result came first.
                AddLuaScript.luaEnv.Global.Get<LuaFunction>("CTSAccountLogin").Call(Root.chaotuuid, Root.chaotutoken, "1", "0", Root.quickUsername);
                break;
            case 5:
                // Status 5 hands the whole raw message to Lua unchanged.
                AddLuaScript.luaEnv.Global.Get<LuaFunction>("CallSDKResultRetrun").Call(arg0);
                break;
            case 6://SDK初始化成功
                break;
            case 7://防沉迷的退出
                Root.QuitGameNoNet();
                break;
            case 8:
                TapFastAnti(Root.chaotuuid);
                break;
            case 9:
                // Status 9 stores the second field as Root.age and throws if it is not a number.
                Root.age = int.Parse(Strs[1]);
                break;
            default:
                break;
        }


    }



    /// <summary>
    /// Waits frame by frame until the active scene is named "LoginScene", then asks the native side
    /// for the age; nothing in this class starts this coroutine.
    /// </summary>
    IEnumerator QUICKSwich()
    {
        yield return new WaitUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "LoginScene");
        GetAge();
    }

   


    public void InitQuickSdk()
    {
        // Every native call looks up the activity again, and the named Java method must exist on
        // that activity with matching parameter types.
        new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity").Call("InitQuickSdk");
    }

    public void Login()
    {
        // Login sets _IsSDKSelect to 0 and SwitchAccount sets it to 1 before the same kind of
        // native call, so the flag records which entry point started it.
        Root._IsSDKSelect = 0;
        Login2();
    }

    public void Login2()
    {
        new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity").Call("TapLogin");
    }

    /// <summary>
    /// Must be started as a coroutine; it checks each frame until a status 1 result has set
    /// _SDKTrue, then calls CommonLogin.
    /// </summary>
    public IEnumerator IELogin()
    {
        yield return new WaitUntil(() => _SDKTrue == true);
        new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity").Call("CommonLogin");
    }

    public void TLogin()
    {
        new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity").Call("TLogin");
    }

    public void WXLogin()
    {
        new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity").Call("WXLogin");
    }


    /// <summary>
    /// 支付接口
    /// </summary>
    /// <param name="price">价格</param>
    /// <param name="serverId">区服ID</param>
    /// <param name="serverName">区服名字</param>
    /// <param name="playerNickname">角色名字</param>
    /// <param name="playerid">角色ID</param>
    /// <param name="playerlv">角色等级</param>
    /// <param name="vip"></param>
    /// <param name="gold">剩余元宝 </param>
    /// <param name="cpOrderId">CP自己的订单号，给CP回填用的</param>
    /// <param name="GoodsName">商品名字</param>
    /// <param name="goodsDesc">对应的商品描述</param>
    /// <param name="num">对应商品个数，一般为1</param>
    /// <param name="goodsId">商品ID</param>
    public void PayOrderSDK(double price, string serverId, string serverName, string playerNickname, string playerid, string playerlv, string vip, string gold, string cpOrderId, string GoodsName, string goodsDesc, int num, string goodsId, string extrasParams)
    {
        // Arguments are passed in the declared order and types (a double, strings, an int), so the
        // Java QPay and Pay methods must accept the same sequence.
        if (Root._ISQuck)
        {
            new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity").Call("QPay", price, serverId, serverName, playerNickname, playerid, playerlv, vip, gold, cpOrderId, GoodsName, goodsDesc, num, goodsId, extrasParams);

        }
        else
        {         
           new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity").Call("Pay", price, serverId, serverName, playerNickname, playerid, playerlv, vip, gold, cpOrderId, GoodsName, goodsDesc, num, goodsId, extrasParams);
         }
     
    }
    /// <summary>
    /// 渠道必须更新用户信息
    /// </summary>
    /// <param name="isFirstCreateRole">角色是否第一次被创建
    //1-角色创建时；
    //0-角色升级</param>
    /// <param name="serverId">区服ID，CP从服务器拉过来的</param>
    /// <param name="serverName">区服名字，CP从服务器拉过来的</param>
    /// <param name="playerNickName">角色名字</param>
    /// <param name="playerId">角色ID</param>
    /// <param name="vip">-1金额游戏没有vip的话就写-1</param>
    /// <param name="gold">元宝</param>
    /// <param name="lv">等级 -1角色还未创建</param>
    /// <param name="sex">性别</param>
    /// <param name="power">没有可以传-1</param>
    /// <param name="fessionId">-1表示还没创建女儿的角色</param>
    /// <param name="fession">职业/种族</param>
    /// <param name="headImg">角色头像</param>
    public void UpdateRoleInfo(int isFirstCreateRole, string serverId, string serverName, string playerNickName, string playerId, string vip, string gold, string lv, string sex, string power, string fessionId, string fession, string headImg)
    {
        // isFirstCreateRole is 1 on role creation and 0 on level-up; every other argument is
        // passed on as a string.
        if (Root._ISQuck)
        {
            new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity").Call("QSetRoleInfo", isFirstCreateRole, serverId, serverName, playerNickName, playerId, vip, gold, lv, sex, power, fessionId, fession, headImg);

        }
        else
        {
            new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity").Call("UpdateRoleInfo", isFirstCreateRole, serverId, serverName, playerNickName, playerId, vip, gold, lv, sex, power, fessionId, fession, headImg);
        }
    }


    public void Loginout()
    {

        new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity").Call("TapOut");

    }

    public void ExitGame()
    {
        // ExitGame and Exit call the same method when _ISQuck is true, but otherwise call ExitGame
        // and ExitFinish respectively; Root calls Exit from OnApplicationQuit.
        if (Root._ISQuck)
        {
            new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity").Call("QExitGame");
        }
        else
        {
            new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity").Call("ExitGame");
        }
    }

    public void Exit()
    {
        if (Root._ISQuck)
        {
            new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity").Call("QExitGame");
        }
        else
        {
            new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity").Call("ExitFinish");
        }
    }

    public void ShowLogin()
    {
        // When _ISQuck is true the login screen comes from QLogin, otherwise from ShowLogin.
        if (Root._ISQuck)
        {
            new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity").Call("QLogin");
        }
        else
        {
            new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity").Call("ShowLogin");

        }
     
    }

    public void SwitchAccount()
    {
        Root._IsSDKSelect = 1;
        SwitchAccount2();

    }

    public void SwitchAccount2()
    {
    
        new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity").Call("SwitchAccount");
    }

    public void Share(int actionID, string actionDes)
    {
        // Does nothing when _ISQuck is true.
        if (!Root._ISQuck)
        {
            new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity").Call("Share", actionID, actionDes);
        }

    }


    public void IsReal()
    {
        new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity").Call("IsReal");
    }


    public void GetAge()
    {
        new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity").Call("GetAge");
    }

    public void JoinGroup(string str)
    {
        if (!Root._ISQuck)
        {
            new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity").Call("JoinGroup", str);
        }
    }

    public void StartFloating()
    {
        if (!Root._ISQuck)
        {
            new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity").Call("StartFloating");
        }
    }

    public void RemoveFloat()
    {
        if (!Root._ISQuck)
        {
            new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity").Call("RemoveFloat");
        }
    }

    public void UpGradeAccount()
    {
        new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity").Call("UpGradeAccount");
    }

    public void ShowQuestionnaireView()
    {
        new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity").Call("ShowQuestionnaireView");
    }

    public void GetDefaultQustionnaireId()
    {
        new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity").Call("GetDefaultQustionnaireId");

    }

    public void GetDefaultQustionnaireUrl()
    {
        new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity").Call("GetDefaultQustionnaireUrl");
    }

    public void ShowQuestionnaireWithId(string id)
    {
        new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity").Call("ShowQuestionnaireWithId", id);
    }

    public void TapFastAnti(string id)
    {
        new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity").Call("TapFastAnti", id);
    }

    public void TapAnti(string id)
    {
        new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity").Call("TapAnti", id);
    }

    public void GetAgeRange()
    {
        new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity").Call("GetAgeRange");
    }

    public void TapQuickLogin()
    {
        new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity").Call("TapQuickLogin");
    }

    public void ShowAD(string id)
    {
        // Sends the ad id together with Root's player id and the game channel id turned into a
        // string.
        new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity").Call("loadAd", id, Root._PlayerId, Root._GameChannelId.ToString());
    }

    public void WebUrl(string url)
    {
        new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity").Call("WebUrl", url);
    }

    public void ResetData()
    {
        // Clears the selected channel to -1 and sets the game channel to 4, not the initial 5 from
        // Root.
        Root._SelectGameChannelId = -1;
        Root._GameChannelId = 4;
    }
    public void SwichQuick()
    {
        // Switches to the gate channel, closes the current connection, and reconnects to whatever
        // _Host and _RoutePort hold now, so UpdateRoutePort must run first to reach a different
        // route.
        Root._CurrentChannelId = Root._GateChannelId;
        NetMgr._SrvConn.CloseConnect();
        NetMgr._SrvConn.ConnectServer(Root._Host, Root._RoutePort);
    }
}
