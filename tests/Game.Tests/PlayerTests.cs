/*
 * Runs the whole player entry point, Program.Main, on the test thread. A background task watches
 * the live scene and posts work back onto the host loop with Host.Post. The first run ends through
 * Application.Quit once UpdateCheck is active; the second ends at its --seconds limit. Afterwards
 * the test checks timing, the components on the main object and the UpdateCheck panel.
 */
using System.Threading;
using System.Threading.Tasks;
using FairyGUI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using Xunit;

namespace Game.Tests
{
    public class PlayerTests : GameTest
    {
        [Fact]
        public void Player_builds_the_first_scene_and_runs_until_Application_Quit()
        {
            // Clearing the singleton lets the watcher wait until Main has created a fresh
            // SystemHelp.
            SystemHelp._Instance = null;
            string first = null;
            var quit = Task.Run(() =>
            {
                SpinWait.SpinUntil(() => SystemHelp._Instance != null, 10000);
                // Scene and object queries are posted to the host loop rather than run on the task
                // thread.
                Host.Post(() => first = SceneManager.GetActiveScene().name + " " + (GameObject.Find("Logo")?.GetComponent<LogoPanelManager>() != null));
                SpinWait.SpinUntil(() => SceneManager.GetActiveScene().name == "UpdateCheck", 10000);
                Host.Post(Application.Quit);
            });
            // Main returns 0 both when the app quits and when the time limit runs out.
            Assert.Equal(0, Program.Main(new[] { "--seconds", "30", "--data", Persistent }));
            quit.Wait();
            Assert.Equal("Logo True", first);
            Assert.True(Host.QuitRequested);
            Assert.InRange(Time.unscaledTime, 1.95f, 3f); // the logo's transition t0 lasts 2 s
            Assert.Equal("UpdateCheck", SceneManager.GetActiveScene().name);
            Assert.True(SystemHelp._Instance._DebugLog && SystemHelp._Instance._DebugABLoad);
            GameObject main = SystemHelp._Instance.gameObject;
            Assert.All(new[] { typeof(DebugManager), typeof(SDKManager), typeof(ABLoad), typeof(AudioManager), typeof(NetEvent), typeof(NetTips), typeof(ExceptionHandlerManager), typeof(Root) },
                t => Assert.NotNull(main.GetComponent(t)));
            GameObject check = GameObject.Find("UpdateCheck");
            Assert.Equal("ResCommon/UpdateCheck", check.GetComponent<UIPanel>().packageName + "/" + check.GetComponent<UIPanel>().componentName);
            Assert.All(new[] { typeof(VideoPlayer), typeof(UpdateCheckPanel), typeof(VersionIsUpdate) }, t => Assert.NotNull(check.GetComponent(t)));

            // With a 0.5 s limit and no quit, the run stops on time and QuitRequested stays false.
            Assert.Equal(0, Program.Main(new[] { "--seconds", "0.5", "--data", Persistent }));
            Assert.False(Host.QuitRequested);
            Assert.InRange(Time.unscaledTime, 0.49f, 0.52f);
        }
    }
}
