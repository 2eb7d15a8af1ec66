/*
 * Checks SDKManager against the AndroidJavaObject recorder, whose Calls list holds each call made
 * on the Unity player activity. OnResultRetrun is fed pipe-separated results, and the first field
 * picks the action. The second test runs every SDK entry point in one batch, twice, to compare the
 * default call names with the _ISQuck ones. Root holds static state that the SDK writes, so that
 * test saves and restores it in finally.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SdkTests : GameTest
    {
        const string Activity = "com.unity3d.player.UnityPlayer.currentActivity.";

        /// <summary>
        /// TakeCalls joins the recorded calls with spaces, drops the activity prefix and empties
        /// the list. Each assertion therefore sees only the calls made since the previous one.
        /// </summary>
        static string TakeCalls()
        {
            string calls = string.Join(" ", AndroidJavaObject.Calls.Select(c => c.StartsWith(Activity) ? c.Substring(Activity.Length) : c));
            AndroidJavaObject.Calls.Clear();
            return calls;
        }

        [Fact]
        public void OnResultRetrun_acts_on_each_status()
        {
            Make<SystemHelp>();
            InstallResources();
            Make<AddLuaScript>();
            var sdk = Make<SDKManager>();
            Host.Frame();
            AndroidJavaObject.Calls.Clear();

            // Status 1 copies name, uuid and token into Root and asks for TapFastAnti with that
            // uuid.
            sdk.OnResultRetrun("1|name|uuid1|tok1");
            Assert.True(SDKManager._SDKTrue);
            Assert.Equal(("name", "uuid1", "tok1", "0"), (Root.quickUsername, Root.chaotuuid, Root.chaotutoken, Root._ChannelId));
            Assert.Equal("TapFastAnti(uuid1)", TakeCalls());

            // Status 4 asks for the age range and logs the account login with the uuid and token
            // stored by status 1.
            sdk.OnResultRetrun("4");
            Assert.Equal("GetAgeRange()", TakeCalls());
            Assert.Contains("Log: CTSAccountLogin\tuuid1\ttok1\t1\t0\tname", Logs);
            // Status 5 is logged whole. Status 8 repeats the anti-addiction call, and status 9
            // parses its second field as the age.
            sdk.OnResultRetrun("5|paid|9");
            Assert.Contains("Log: CallSDKResultRetrun\t5|paid|9", Logs);
            sdk.OnResultRetrun("8");
            Assert.Equal("TapFastAnti(uuid1)", TakeCalls());
            sdk.OnResultRetrun("9|17");
            Assert.Equal(17, Root.age);

            // Host.Call logs exceptions instead of throwing them. A status of 9 with no second
            // field indexes past the split array, and a non-numeric status fails to parse.
            Host.Call(sdk, "OnResultRetrun", "9");
            Assert.Contains(Logs, l => l.StartsWith("Exception: IndexOutOfRangeException"));
            Host.Call(sdk, "OnResultRetrun", "ok|1");
            Assert.Contains(Logs, l => l.StartsWith("Exception: FormatException"));

            Assert.False(Host.QuitRequested);
            // Status 7 quits the application.
            sdk.OnResultRetrun("7");
            Assert.True(Host.QuitRequested);
        }

        [Fact]
        public void Sdk_calls_reach_the_activity_with_their_arguments()
        {
            var sdk = Make<SDKManager>();
            // The batch is run twice with identical arguments, so any change in the expected
            // strings comes from the _ISQuck switch alone.
            Action all = () =>
            {
                sdk.InitQuickSdk(); sdk.Login(); sdk.TLogin(); sdk.WXLogin();
                sdk.PayOrderSDK(6, "s1", "S", "nick", "p1", "3", "0", "100", "o1", "Gold", "desc", 1, "g1", "x");
                sdk.UpdateRoleInfo(1, "s1", "S", "nick", "p1", "0", "100", "3", "f", "-1", "-1", "none", "h");
                sdk.Loginout(); sdk.ExitGame(); sdk.Exit(); sdk.ShowLogin(); sdk.SwitchAccount();
                sdk.Share(2, "d"); sdk.IsReal(); sdk.GetAge(); sdk.JoinGroup("k"); sdk.StartFloating(); sdk.RemoveFloat();
                sdk.UpGradeAccount(); sdk.ShowQuestionnaireView(); sdk.GetDefaultQustionnaireId(); sdk.GetDefaultQustionnaireUrl();
                sdk.ShowQuestionnaireWithId("q"); sdk.TapFastAnti("u"); sdk.TapAnti("u"); sdk.GetAgeRange(); sdk.TapQuickLogin();
                sdk.ShowAD("ad"); sdk.WebUrl("w");
            };
            // common holds the calls that are the same in both runs, with {0} standing for three
            // calls made only in the default run. loadAd gets the player id and the game channel.
            const string common = "IsReal() GetAge() {0}UpGradeAccount() ShowQuestionnaireView() GetDefaultQustionnaireId() GetDefaultQustionnaireUrl() " +
                "ShowQuestionnaireWithId(q) TapFastAnti(u) TapAnti(u) GetAgeRange() TapQuickLogin() loadAd(ad, p9, 4) WebUrl(w)";
            int channel = Root._GameChannelId;
            Root._PlayerId = "p9";
            Root._SelectGameChannelId = 3;
            // ResetData sets the select channel to -1 and the game channel to 4, and that 4 shows
            // up as loadAd's last argument.
            sdk.ResetData();
            Assert.Equal((-1, 4), (Root._SelectGameChannelId, Root._GameChannelId));
            AndroidJavaObject.Calls.Clear();
            try
            {
                all();
                // Running the batch leaves _IsSDKSelect at 1.
                Assert.Equal(1, Root._IsSDKSelect);
                Assert.Equal("InitQuickSdk() TapLogin() TLogin() WXLogin() Pay(6, s1, S, nick, p1, 3, 0, 100, o1, Gold, desc, 1, g1, x) " +
                    "UpdateRoleInfo(1, s1, S, nick, p1, 0, 100, 3, f, -1, -1, none, h) TapOut() ExitGame() ExitFinish() ShowLogin() SwitchAccount() " +
                    "Share(2, d) " + string.Format(common, "JoinGroup(k) StartFloating() RemoveFloat() "), TakeCalls());
                // With _ISQuck true, Pay and UpdateRoleInfo become QPay and QSetRoleInfo, both
                // ExitGame and Exit become QExitGame, and ShowLogin becomes QLogin. Share,
                // JoinGroup, StartFloating and RemoveFloat make no call.
                Root._ISQuck = true;
                all();
                Assert.Equal("InitQuickSdk() TapLogin() TLogin() WXLogin() QPay(6, s1, S, nick, p1, 3, 0, 100, o1, Gold, desc, 1, g1, x) " +
                    "QSetRoleInfo(1, s1, S, nick, p1, 0, 100, 3, f, -1, -1, none, h) TapOut() QExitGame() QExitGame() QLogin() SwitchAccount() " +
                    string.Format(common, ""), TakeCalls());

                SDKManager._SDKTrue = false;
                // IELogin makes no call while _SDKTrue is false. It calls CommonLogin on the frame
                // after the flag turns true.
                sdk.StartCoroutine(sdk.IELogin());
                Host.Run(0.1f);
                Assert.Equal("", TakeCalls());
                SDKManager._SDKTrue = true;
                Host.Frame();
                Assert.Equal("CommonLogin()", TakeCalls());
            }
            finally { Root._ISQuck = false; Root._GameChannelId = channel; Root._PlayerId = ""; }
        }
    }
}
