/*
 * Persistent singleton that owns the network popup and the quit popup; it creates both hidden as
 * its children and survives scene loads. Update adds up frame time, and while the device reports
 * no reachability it calls Tips each time at least three seconds have built up, then resets the
 * count. Tips shows the disconnect message only on the update-check and login scenes. NetErrorTips
 * raises the failure flag that NetTipPanel's retry reads. Escape defers to SDKManager when one
 * exists, and otherwise shows the quit popup.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using XLua;

public class NetTips : MonoBehaviour
{


    public static NetTips _Instacne;


    //网络访问超出次数
    public bool IsNetErrorTips=false;

    public GameObject tips;

    float times;

    public GameObject _QuitApp;
    void Awake()
    {
        _Instacne = this;
        IsNetErrorTips = false;
        tips =Instantiate(Resources.Load("Prefabs/NetTipPanel")) as GameObject;
        tips.SetActive(false);
        tips.transform.SetParent(this.transform);

        _QuitApp= Instantiate(Resources.Load("Prefabs/QuitPanel")) as GameObject;
        _QuitApp.SetActive(false);
        _QuitApp.transform.SetParent(this.transform);
        DontDestroyOnLoad(gameObject);
    }

    private void Update()
    {
        if (!NetAvailable)//是否连接网络
        {
            // The timer keeps rising while the device is online. After 10 s online, the first
            // offline frame therefore sees times >= 3 and calls Tips at once, then again every 3
            // s.
            if (times >= 3)
            {
                times = 0;
                Tips();
            }
        }

        times += Time.deltaTime;
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (SDKManager._Instance!=null)
            {
                SDKManager._Instance.ExitGame();
            }
            else
            {
                _QuitApp.SetActive(true);
            }
        }
    }

    //判断网络断开连接弹出提示 SDK扩展
    public void Tips()
    {
        //获取场景名
        string scoreName = SceneManager.GetActiveScene().name;
        //更新检测界面
        if (scoreName == "UpdateCheck")
        {
            IsShowTips(true, "网络已断开连接\n请检查网络", false);
        }
        else if (scoreName == "LoginScene")
        {
            if (!NetAvailable)
            {
                IsShowTips(true, "网络已断开连接\n请检查网络", false);
            }
        }
    }

    //判断是否请求超过次数，超过次数直接提示退出游戏SDK扩展
    public void NetErrorTips()
    {
        IsNetErrorTips = true;
        IsShowTips(true, "检测与服务器连接出现故障\n是否退出游戏", false);
    }
    /// <summary>
    /// 弹出的窗体，文本内容，False显示 隐藏按钮True显示按钮
    /// </summary>
    /// <param name="isShow"></param>
    /// <param name="msg"></param>
    public void IsShowTips(bool isShow,string msg,bool selectShow)
    {
        
        tips.SetActive(isShow);
        tips.GetComponent<NetTipPanel>().SetTxt(msg);
        // The message and layout are written even when isShow is false. selectShow true selects
        // controller index 1, and false selects index 0.
        tips.GetComponent<NetTipPanel>()._CtrShow.selectedIndex = selectShow ? 1 : 0;
    }
    /// <summary>
    /// 检查网络
    /// </summary>
    public static bool NetAvailable
    {
        get
        {
            // This reflects only the OS reachability state, not whether any server answers.
            return Application.internetReachability != NetworkReachability.NotReachable;
        }
    }
    /// <summary>
    /// 检查网络能连接的状态
    /// </summary>
    /// <returns></returns>
    private static bool PingNetAddress()
    {
        string PingTargetIP = "www.baidu.com";
        bool success = false;
        System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping();
        try
        {
            // Blocks for up to 3000 ms. Only IPStatus.Success counts as success, and any exception
            // from the ping yields false.
            System.Net.NetworkInformation.PingReply pr = ping.Send(PingTargetIP, 3000);
            if (pr.Status == System.Net.NetworkInformation.IPStatus.TimedOut) //IPStatus.TimedOut为连接超时
            {
                success = false;
            }
            if (pr.Status == System.Net.NetworkInformation.IPStatus.Success)
            {
               
                success = true;
            }
            else
            {
                success = false;
            }
        }
        catch
        {
            success = false;
        }
        return success;
    }
}
