/*
 * Runs the logo screen. Awake registers the ResCommon FairyGUI package, Start plays the panel's t0
 * transition, and the transition's completion callback loads _NextScene. The video handlers lead
 * to the same scene load when playback ends or fails.
 */
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.SceneManagement;
using FairyGUI;
using FairyGUI.Utils;
using XLua;


[Hotfix(HotfixFlag.Stateless)]
public class LogoPanelManager : MonoBehaviour
{
    //跳转场景
    public string _NextScene="UpdateCheck";
    public VideoPlayer _Video;
    void Awake()
    {
        UIPackage.AddPackage("FUI/ResCommon");
    }
    private void Start()
    {
        CreateUI();
    }

    //[Luo/lua调用c#]导出函数栈
    [LuaCallCSharp(GenFlag.No)]
    void CreateUI()
    {
        GComponent _this = transform.GetComponent<UIPanel>().ui;
        _this.GetTransition("t0").Play(delegate
        {
            //播放结束，进入到下一个场景
            SceneManager.LoadScene(_NextScene);
        });
    }

    //播放开始视频
    void PlayStartMoves()
    {
        _Video.Play();
    }

    /// <summary>
    /// The signature matches VideoPlayer's loopPointReached event; a video error likewise moves on
    /// to the next scene after logging.
    /// </summary>
    void EndReached(VideoPlayer vPlayer)
    {
        SceneManager.LoadScene(_NextScene);
    }
    //播放视频出错
    void ErrorReceived(VideoPlayer vPlayer,string msg)
    {
        Debug.LogError(string.Format("视频出错{0}", msg));
        SceneManager.LoadScene(_NextScene);
    }

}
