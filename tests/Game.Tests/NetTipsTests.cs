using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>The network tip, the quit panel and the exception panel.</summary>
    public class NetTipsTests : GameTest
    {
        [Fact]
        public void NetTips_shows_the_tip_every_3s_offline_in_UpdateCheck_and_LoginScene_Escape_opens_the_quit_panel_and_quit_closes_the_app()
        {
            SceneManager.LoadScene("UpdateCheck");
            var nt = Make<NetTips>();
            Application.internetReachability = NetworkReachability.NotReachable;
            Host.Run(2.9f);
            Assert.False(nt.tips.activeSelf);
            Host.Run(0.2f);
            var panel = nt.tips.GetComponent<NetTipPanel>();
            Assert.True(nt.tips.activeSelf);
            Assert.Equal(("网络已断开连接\n请检查网络", 0), (panel._TipTxt.text, panel._CtrShow.selectedIndex));
            SceneManager.LoadScene("MainScene");
            nt.tips.SetActive(false);
            Host.Run(3.1f);
            Assert.False(nt.tips.activeSelf);
            SceneManager.LoadScene("LoginScene");
            Host.Run(3.1f);
            Assert.True(nt.tips.activeSelf);
            nt.NetErrorTips();
            Assert.True(nt.IsNetErrorTips);
            Assert.Equal("检测与服务器连接出现故障\n是否退出游戏", panel._TipTxt.text);

            Input.PressKey(KeyCode.Escape);
            Host.Frame();
            Assert.True(nt._QuitApp.activeSelf);
            nt._QuitApp.GetComponent<QuitAppPanel>()._CancelBtn.onClick.Call();
            Assert.False(nt._QuitApp.activeSelf);
            Make<SDKManager>();
            Input.PressKey(KeyCode.Escape);
            Host.Frame();
            Assert.False(nt._QuitApp.activeSelf);
            Assert.Contains("Log: AndroidJava com.unity3d.player.UnityPlayer.currentActivity.ExitGame()", Logs);
            panel._QuitBtn.onClick.Call();
            Assert.True(Host.QuitRequested);
            Assert.False(nt.tips.activeSelf);
        }

        [Fact]
        public void NetTipPanel_retry_hides_the_tip_or_quits_after_net_errors()
        {
            SceneManager.LoadScene("LoginScene");
            var nt = Make<NetTips>();
            nt.IsShowTips(true, "retry?", true);
            Host.Frame();
            var panel = nt.tips.GetComponent<NetTipPanel>();
            Assert.Equal(1, panel._CtrShow.selectedIndex);
            panel._TryBtn.onClick.Call();
            Assert.False(nt.tips.activeSelf);
            Assert.False(Host.QuitRequested);
            Application.internetReachability = NetworkReachability.NotReachable;
            nt.IsShowTips(true, "retry?", true);
            panel._TryBtn.onClick.Call();
            Assert.False(nt.tips.activeSelf || Host.QuitRequested);
            nt.NetErrorTips();
            panel._TryBtn.onClick.Call();
            Assert.True(Host.QuitRequested);
        }
    }
}
