/*
 * Network error popup controlled by NetTips, which sets its text through SetTxt and its button
 * layout through _CtrShow. Quit exits the app on the update-check and login scenes, otherwise
 * returns to the login scene, and then hides the popup. Retry exits when NetTips has flagged
 * repeated failures. When the network is reachable in the main scene, it asks the server
 * connection to receive again; otherwise it only hides the popup.
 */
using FairyGUI;
using UnityEngine;
using UnityEngine.SceneManagement;
using XLua;

public class NetTipPanel : MonoBehaviour
{
    //Fui组件
    public GComponent _This;

    //二级面板
    public GLabel _SurePanel;

    //标题
    public GTextField _TipTxt;

    //退出
    public GButton _QuitBtn;

    //重试
    public GButton _TryBtn;

    //根据不同情况修改为不同的状态
    public Controller _CtrShow;

    public bool _IsSend;

    
    private void Awake()
    {
        _This = GetComponent<UIPanel>().ui;
        _SurePanel = _This.GetChild("SurePanel").asLabel;
        _TipTxt = _SurePanel.GetChild("title").asTextField;
        // The panel's Cancel child acts as quit and its Sure child acts as retry.
        _QuitBtn = _SurePanel.GetChild("Cancel").asButton;
        _TryBtn = _SurePanel.GetChild("Sure").asButton;

        _CtrShow = _This.GetController("Show");
    }


    private void Start()
    {
        _QuitBtn.onClick.Add(OnClickQuit);
        _TryBtn.onClick.Add(OnClickTry);
    }
    //设置弹出文本框文字
    public void SetTxt(string msg)
    {
        _TipTxt.text = msg;
    }

    void OnClickQuit()
    {
       
        if (SceneManager.GetActiveScene().name == "UpdateCheck"|| SceneManager.GetActiveScene().name == "LoginScene")
        {
            //登陆和检测界面 不可以重试只能退出
             Application.Quit();
        }
        else
        {
            //连接服务器退回到登陆界面
           ABLoad._Instance.LoadScence("scenes", "LoginScene");
        }
        // Application.Quit is ignored in the editor, so there this line still just hides the
        // popup.
        this.gameObject.SetActive(false);
    }

    //点击重新连接
    void OnClickTry()
    {
        if (NetTips.NetAvailable) //判断是否存在网络
        {
            if (NetTips._Instacne.IsNetErrorTips)
            {
                Application.Quit();
                return;
            }
           
            if (SceneManager.GetActiveScene().name == "MainScene")
            {
                NetMgr._SrvConn.AgainReceive();
            }
        }
        else
        {
            if (NetTips._Instacne.IsNetErrorTips)
            {
                Application.Quit();
                return;
            }
        }
        this.gameObject.SetActive(false);
    }
}
