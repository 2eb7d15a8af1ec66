/*
 * Drives the update-check screen and exposes itself through _Instance. A confirmation box uses
 * modes 0 to 6 on the ShowSizeTip controller. ShowSurePanel selects a mode and its texts;
 * OnClickSure reads the mode, resets it to 0 and acts on it; OnClickQuit exits unless the mode is
 * 4, 5 or 6. A VideoPlayer on this object renders into a texture shown in a loader. PlayVideo
 * starts a clip and pauses background music, and PlayEnd, reached at clip end or by the skip
 * button, resets the Video controller, stops playback and resumes music.
 */
using FairyGUI;
using UnityEngine;
using UnityEngine.Video;

public class UpdateCheckPanel : MonoBehaviour
{
    public static UpdateCheckPanel _Instance;
    public GComponent _This;

    //进度条
    public GProgressBar _ProBar;

    public GTextField _ProBarTxt;

    //提示文本
    public GTextField _TipTxt;

    //版本
    public GTextField _Version;

    //切换视频
    public GButton _QuitVideo;
    public GLoader _LoaderVideo;

    //二级面板
    public GLabel _SurePanel;

    public GTextField _SureTitle;

    public GButton _SureBtn;

    public GButton _QuitBtn;

    //根据不同情况修改为不同的状态
    public Controller _ShowSizeCon;
    public Controller _ConVideo;
    VideoPlayer _Video;

    private void Awake()
    {
        _Instance = this;
        _This = GetComponent<UIPanel>().ui;

        _ProBar = _This.GetChild("Bar").asProgress;
        _ProBarTxt = _This.GetChild("BarTxt").asTextField;
        _TipTxt = _This.GetChild("TipTxt").asTextField;
        _ShowSizeCon = _This.GetController("ShowSizeTip");

        _SurePanel = _This.GetChild("Size").asLabel;
        _SureTitle = _SurePanel.GetChild("Title").asTextField;
        _SureBtn = _SurePanel.GetChild("Sure").asButton;
        _QuitBtn = _SurePanel.GetChild("Cancel").asButton;

        _Version = _This.GetChild("Ver").asTextField;

        _LoaderVideo = _This.GetChild("n22").asLoader;
        _QuitVideo = _This.GetChild("Quit").asButton;
        _ConVideo = _This.GetController("Video");

        _Video = GetComponent<VideoPlayer>();
        // The VideoPlayer must have a targetTexture; wrapping it in NTexture lets the n22 loader
        // display each rendered frame.
        _LoaderVideo.image.texture = new NTexture(_Video.targetTexture);
    }

    private void Start()
    {
        _SureBtn.onClick.Add(OnClickSure);
        _QuitBtn.onClick.Add(OnClickQuit);
        _QuitVideo.onClick.Add(OnClickQuitVideo);
        // Clip end and the skip button share PlayEnd, so skipping behaves the same as finishing.
        _Video.loopPointReached += PlayEnd;
        _Version.text = Root._Version;
        Controller con = _This.GetController("c1");
        // The c1 controller is optional. When it exists, index 0 is chosen for one specific
        // package name and index 1 for any other.
        if (con != null)
        {
            if (Root._PackageName == "com.prineto.xdwcjh")
            {
                //全民钫影
                con.selectedIndex = 0;
            }
            else
            {
                //全部奇光
                con.selectedIndex = 1;
            }
        }
    }

    //确定事件回调
    void OnClickSure()
    {
        //获取状态
         int show= _ShowSizeCon.selectedIndex;
        // Resetting before the switch closes the box first. ShowSurePanel's mode 2 relies on this
        // because it calls here at once: mode 2 is set, read back here and cleared to 0, and
        // DownLoadRes runs without a tap.
        _ShowSizeCon.selectedIndex = 0;
        switch (show)
        {
            case 0:
               
                break;
            case 1:
                //资源更新去下载
                FindObjectOfType<ResUpdate>().DownLoadRes();
                break;
            case 2:
                //资源校验出错去下载
                FindObjectOfType<ResUpdate>().DownLoadRes();
                break;
            case 3:
                // When an APK URL is set, the button opens it in the browser; without one, it
                // exits.
                if (Root._ApkUrl != "")
                {
                    //进入浏览器下载
                    VersionIsUpdate.JumpWeb(Root._ApkUrl);
                }
                else
                {
                    //退出游戏
                   Root.QuitGameNoNet();
                }
                break;
            case 4:
                //不需要更新直接退出游戏
                Root.QuitGameNoNet();
                break;
            case 5:
                Root.QuitGameNoNet();
                break;
            case 6:
                Root.QuitGameNoNet();
                break;
        }
    }

    //取消事件回调
    void OnClickQuit()
    {
       
        int show = _ShowSizeCon.selectedIndex;
        // Cancel does nothing in modes 4 to 6, because it neither exits nor resets the controller
        // there. In modes 0 to 3 it exits.
        switch (show)
        {
            case 4:
            case 5:
            case 6:
                break;
            default:
                //不需要更新直接退出游戏
                Root.QuitGameNoNet();
                break;
        }
    }

    //点击退出视频
    void OnClickQuitVideo()
    {
        PlayEnd(_Video);
    }

    #region 方法
    //index 0 不显示 1下载提示 2资源校验出错3服务器升级4切换服务器 包名判断提示
    public void ShowSurePanel(int index,string msg)
    {
        _ShowSizeCon.selectedIndex = index;
        // The defaults are restored on each call so the download texts set by modes 3, 5 or 6 do
        // not carry over into a later mode.
        _SureTitle.text = "确认";
        _SureBtn.title = "确  定";

        switch (index)
        {
            case 0:
               
                break;
            case 1:
                //资源更新去下载
                _SurePanel.title = msg;
                break;
            case 2:
                OnClickSure();
                break;
            case 3:
                if (Root._ApkUrl!="")
                {
                    _SureTitle.text = "提示";
                    _SureBtn.title = "前往下载";
                }
                break;
            case 4:
                //不需要更新直接退出游戏
                break;
            // Mode 5 replaces the box title with msg, while mode 6 keeps the existing title. Apart
            // from mode 5, msg is used only by mode 1.
            case 5:
            case 6:
                if (index==5)
                {
                    _SurePanel.title=msg;
                }
                _SureTitle.text = "提示";
                _SureBtn.title = "前往下载";
                break;
        }
    }

    public void ShowVideo()
    {
    }

    //设置进度条
    public void SetProgress(float pro)
    {
        // pro is a 0 to 1 fraction truncated to a whole percent, e.g. 0.456 gives 45 and "45%". A
        // negative value such as -0.5 gives -50, which the next line clamps to 0.
        _ProBar.value =(int) (pro * 100);
        _ProBar.value = _ProBar.value < 0 ? 0 : _ProBar.value;
        _ProBarTxt.text = _ProBar.value.ToString() + "%";
    }

    //设置提示文本
    public void SetTip(string msg)
    {
        _TipTxt.text = msg;
    }

    //播放视频
    public void PlayVideo(string videoname)
    {
        _Video.clip = Resources.Load("MovieVideo/"+videoname) as VideoClip;
        _Video.Play();
        //播放视频暂停背景音乐
        if (AudioManager._Instance._IsBGM&& AudioManager._Instance._BGM!=null)
        {
            AudioManager._Instance._BGM.GetComponent<AudioSource>().Pause();
        }
    }

    //视频结束
    void PlayEnd(UnityEngine.Video.VideoPlayer player)
    {
        //视频结束回到弹窗
        _ConVideo.selectedIndex = 0;
        _Video.Stop();
        if (AudioManager._Instance._IsBGM && AudioManager._Instance._BGM != null)
        {
            AudioManager._Instance._BGM.GetComponent<AudioSource>().Play();
        }
    }
    #endregion
}
