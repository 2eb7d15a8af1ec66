using System.Threading;
using System.Threading.Tasks;
using FairyGUI;
using UnityEngine;
using UnityEngine.Video;
using Xunit;

namespace Game.Tests
{
    public class PlayerTests : GameTest
    {
        [Fact]
        public void Player_builds_the_first_scene_and_runs_until_Application_Quit()
        {
            SystemHelp._Instance = null;
            var quit = Task.Run(() =>
            {
                SpinWait.SpinUntil(() => SystemHelp._Instance != null, 10000);
                Host.Post(Application.Quit);
            });
            Assert.Equal(0, Program.Main(new[] { "--seconds", "30", "--data", Persistent }));
            quit.Wait();
            Assert.True(Host.QuitRequested);
            Assert.InRange(Time.unscaledTime, 0.01f, 10f);
            Assert.Equal("UpdateCheck", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.True(SystemHelp._Instance._DebugLog && SystemHelp._Instance._DebugABLoad);
            GameObject main = SystemHelp._Instance.gameObject;
            Assert.All(new[] { typeof(DebugManager), typeof(SDKManager), typeof(ABLoad), typeof(AudioManager), typeof(NetEvent), typeof(NetTips), typeof(ExceptionHandlerManager), typeof(Root) },
                t => Assert.NotNull(main.GetComponent(t)));
            GameObject check = GameObject.Find("UpdateCheck");
            Assert.Equal("ResCommon/UpdateCheck", check.GetComponent<UIPanel>().packageName + "/" + check.GetComponent<UIPanel>().componentName);
            Assert.All(new[] { typeof(VideoPlayer), typeof(UpdateCheckPanel), typeof(VersionIsUpdate) }, t => Assert.NotNull(check.GetComponent(t)));

            Assert.Equal(0, Program.Main(new[] { "--seconds", "0.5", "--data", Persistent }));
            Assert.False(Host.QuitRequested);
            Assert.InRange(Time.unscaledTime, 0.49f, 0.52f);
        }
    }
}
