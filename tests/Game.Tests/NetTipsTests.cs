/*
 * Drives NetTips with its NetTipPanel and QuitAppPanel, and ExceptionHandlerManager, through the
 * test Host. Host.Run advances game time, Host.Frame steps one frame, and Host.QuitRequested
 * records an application quit. Each test builds components with Make, changes the scene or the
 * network reachability, and then checks panel visibility, controller pages, panel text and the
 * captured Logs. The first test depends on the order of its steps. The tip appears only after a
 * full three-second period offline, and only in some scenes. Escape behaves differently once an
 * SDKManager exists.
 */
using System;
using System.Linq;
using MELNOTIX;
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
            // The network is offline from the start. After 2.9 s no three-second period has
            // passed, so the tip stays hidden; another 0.2 s crosses it.
            Host.Run(2.9f);
            Assert.False(nt.tips.activeSelf);
            Host.Run(0.2f);
            var panel = nt.tips.GetComponent<NetTipPanel>();
            Assert.True(nt.tips.activeSelf);
            // Page 0 is the layout used for the plain offline message; the second test sees page 1
            // when IsShowTips offers a retry.
            Assert.Equal(("网络已断开连接\n请检查网络", 0), (panel._TipTxt.text, panel._CtrShow.selectedIndex));
            // In MainScene the periodic check does not bring the tip back, even after more than 3
            // s, so hiding it by hand sticks.
            SceneManager.LoadScene("MainScene");
            nt.tips.SetActive(false);
            Host.Run(3.1f);
            Assert.False(nt.tips.activeSelf);
            // LoginScene, like UpdateCheck, shows the offline tip again after the period.
            SceneManager.LoadScene("LoginScene");
            Host.Run(3.1f);
            Assert.True(nt.tips.activeSelf);
            // NetErrorTips reuses the same panel with the server-fault text and raises
            // IsNetErrorTips. The retry button in the next test reads that flag.
            nt.NetErrorTips();
            Assert.True(nt.IsNetErrorTips);
            Assert.Equal("检测与服务器连接出现故障\n是否退出游戏", panel._TipTxt.text);

            // Without an SDKManager, Escape opens the in-game quit panel, and Cancel closes it
            // again.
            Input.PressKey(KeyCode.Escape);
            Host.Frame();
            Assert.True(nt._QuitApp.activeSelf);
            nt._QuitApp.GetComponent<QuitAppPanel>()._CancelBtn.onClick.Call();
            Assert.False(nt._QuitApp.activeSelf);
            // Once an SDKManager exists, Escape goes to the activity's ExitGame call, seen in the
            // logged Java call, and the quit panel stays shut.
            Make<SDKManager>();
            Input.PressKey(KeyCode.Escape);
            Host.Frame();
            Assert.False(nt._QuitApp.activeSelf);
            Assert.Contains("Log: AndroidJava com.unity3d.player.UnityPlayer.currentActivity.ExitGame()", Logs);
            // The tip's own quit button requests the application quit and hides the tip.
            panel._QuitBtn.onClick.Call();
            Assert.True(Host.QuitRequested);
            Assert.False(nt.tips.activeSelf);
        }

        [Fact]
        public void NetTipPanel_quit_returns_to_login_retry_hides_the_tip_or_quits_after_net_errors()
        {
            // Resources, SystemHelp and ABLoad are set up so that the quit button can load
            // LoginScene; the load has finished within 0.1 s of game time.
            InstallResources();
            SceneManager.LoadScene("MainScene");
            Make<SystemHelp>();
            Make<ABLoad>();
            var nt = Make<NetTips>();
            // The third argument of IsShowTips picks the layout: false gives the quit-only page,
            // and true gives page 1 with the retry button.
            nt.IsShowTips(true, "server lost", false);
            Host.Frame();
            var panel = nt.tips.GetComponent<NetTipPanel>();
            panel._QuitBtn.onClick.Call();
            Assert.False(nt.tips.activeSelf);
            Host.Run(0.1f);
            Assert.Equal("LoginScene", SceneManager.GetActiveScene().name);
            nt.IsShowTips(true, "retry?", true);
            Assert.Equal(1, panel._CtrShow.selectedIndex);
            // Retrying while the network is reachable only hides the tip and does not quit.
            panel._TryBtn.onClick.Call();
            Assert.False(nt.tips.activeSelf);
            Assert.False(Host.QuitRequested);
            // Offline, retrying still just hides the tip. Only after NetErrorTips has set
            // IsNetErrorTips does the same button request the quit.
            Application.internetReachability = NetworkReachability.NotReachable;
            nt.IsShowTips(true, "retry?", true);
            panel._TryBtn.onClick.Call();
            Assert.False(nt.tips.activeSelf || Host.QuitRequested);
            nt.NetErrorTips();
            panel._TryBtn.onClick.Call();
            Assert.True(Host.QuitRequested);
        }

        /// <summary>Every quit here logs out first (Root.QuitNetConn / QuitGame): the connection is set up as AppMain does.</summary>
        [Fact]
        public void ExceptionHandler_opens_the_panel_once_per_message_with_tip_codes_stops_time_and_quits()
        {
            Make<SystemHelp>()._DebugLog = true;
            Singleton<Connection>.Instance.Init();
            var go = new GameObject("Handler");
            // The handler is configured while its GameObject is inactive, so the settings are in
            // place before its enable-time setup runs on activation.
            go.SetActive(false);
            var h = go.AddComponent<ExceptionHandlerManager>();
            h.IsHandler = true;
            h.IsQuitWhenException = false;
            // _Tips holds an instance entry and the static _Tips2 holds another. A message
            // containing both substrings yields two bracketed codes in the sure-panel text.
            h._Tips.Add(new ExceptionHandlerManager.ECore { id = 1, tip = "NullReference" });
            // _Tips2 is static, so it is cleared here and again at the end to keep it from leaking
            // into other tests.
            ExceptionHandlerManager._Tips2.Clear();
            ExceptionHandlerManager._Tips2[2] = "bundle";
            go.SetActive(true);
            // A plain log line does not open the panel.
            Debug.Log("fine");
            Assert.Null(GameObject.Find("ExceptionPanel(Clone)"));
            // The same error logged twice leaves a single list entry, and time is paused with
            // timeScale 0 while the panel is open.
            for (int i = 0; i < 2; i++) Debug.LogError("NullReference in bundle load");
            var panel = GameObject.Find("ExceptionPanel(Clone)").GetComponent<ExceptionPanel>();
            Assert.Equal((1, 1, "[40011][50012]", 0f), (panel._ConEx.selectedIndex, panel._List.numChildren, panel._SurePanelTxt.text, Time.timeScale));
            Assert.StartsWith("错误提示：[type]:Error\r\n[exception message]:NullReference in bundle load\r\n", panel._List.GetChildAt(0).text);
            // After Sure, a LogException call adds a second entry to the same panel, written with
            // the exception type in front of its message.
            panel._SureBtn.onClick.Call();
            Debug.LogException(new InvalidOperationException("bad state"));
            Assert.Equal((1, 2), (panel._ConEx.selectedIndex, panel._List.numChildren));
            Assert.Contains("[exception message]:InvalidOperationException: bad state", panel._List.GetChildAt(1).text);
            // Cancel returns the controller to page 0 without quitting.
            panel._CancelBtn.onClick.Call();
            Assert.Equal(0, panel._ConEx.selectedIndex);
            Assert.False(Host.QuitRequested);
            // This step, the error logged with IsQuitWhenException set, and the QuitPanel prefab's
            // Sure button together must produce exactly three quit-start log lines.
            panel._SurePanelSure.onClick.Call();
            h.IsQuitWhenException = true;
            Debug.LogError("again");
            GameObject.Instantiate((GameObject)Resources.Load("Prefabs/QuitPanel")).GetComponent<QuitAppPanel>()._SureBtn.onClick.Call();
            Assert.Equal(3, Logs.Count(l => l == "Log: 开始退出游戏"));
            Assert.True(Host.QuitRequested);
            ExceptionHandlerManager._Tips2.Clear();
        }
    }
}
