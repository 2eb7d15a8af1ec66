/*
 * Tests the game code that makes HTTP requests: Root's stop-info and route fetches,
 * VersionIsUpdate, ResUpdate through UpdateCheckPanel, and the file and word helpers in SystemHelp
 * and GameHelp. Requests go to the servers WebStandIn starts. Host drives frames until a condition
 * holds, and the tests read the results from statics, PlayerPrefs, files under Persistent, opened
 * URLs and Logs. Failures are made in two ways: by pointing a Root URL at a path the server lacks,
 * or by swapping WebRequest.DefaultWebProxy for DeadProxy. Each swap is undone in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using FairyGUI;
using HotFix_Project;
using UnityEngine;
using UnityEngine.Video;
using Xunit;

namespace Game.Tests
{
    /// <summary>The jobs that talk HTTP, against the web stand-in that WebStandIn starts.</summary>
    public class WebTests : GameTest
    {
        /// <summary>
        /// Base URL of the served resource folder. Tests append names such as none.txt or
        /// missing.txt to it to get failing requests.
        /// </summary>
        const string Cdn = "https://cdn.example/BFluffy/";

        /// <summary>
        /// Resets the Root statics that tests change. Null RoutePort lets a new Root fetch routes
        /// again, and an empty _AppCode makes CheckIdNum start on its 501 path.
        /// </summary>
        public WebTests()
        {
            Application.version = "0.0.1";
            Root.IsTest = 1;
            Root.RoutePort = null;
            Root._AppCode = "";
        }

        /// <summary>
        /// Restores the version and IsTest that single tests change (0.0.2 and 0). RoutePort and
        /// _AppCode are reset by the next constructor instead.
        /// </summary>
        public override void Dispose()
        {
            Application.version = "0.0.1";
            Root.IsTest = 1;
            base.Dispose();
        }

        /// <summary>The first scene's objects that the update check needs: SystemHelp, Root, and the UpdateCheck view.</summary>
        static UpdateCheckPanel Boot()
        {
            Make<SystemHelp>();
            Make<Root>();
            // The package is added before the UIPanel names it. The returned panel's
            // _ShowSizeCon.selectedIndex is the state these tests wait on: 0 up to date, 1 asking
            // to download, 3 server upgraded, 4 no connection.
            UIPackage.AddPackage("FUI/ResCommon");
            var go = new GameObject("UpdateCheck");
            var ui = go.AddComponent<UIPanel>();
            ui.packageName = "ResCommon";
            ui.componentName = "UpdateCheck";
            go.AddComponent<VideoPlayer>();
            return go.AddComponent<UpdateCheckPanel>();
        }

        /// <summary>
        /// Skips the list's first two lines and any blank lines. The rest are file names relative
        /// to Persistent, which ResUpdate must download.
        /// </summary>
        static string[] ListedFiles() =>
            File.ReadAllLines(Path.Combine(RepoRoot, "stubs/Servers/www/cdn.example/BFluffy/vdwjh.txt")).Skip(2).Where(l => l != "").ToArray();

        /// <summary>A proxy at a port that nothing listens on, so a request through it gets no response at all.</summary>
        static WebProxy DeadProxy()
        {
            // Port 0 makes the system pick a free loopback port. Stopping the listener leaves that
            // port with nothing listening.
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            int port = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            return new WebProxy("http://localhost:" + port);
        }

        /// <summary>
        /// Entry into the hot-fix code is judged by both components being on Root, not by the panel
        /// state.
        /// </summary>
        static bool Entered() => Root._Instance.GetComponent<AddLuaScript>() != null && Root._Instance.GetComponent<HotFixEnter>() != null;

        [Fact]
        public void Root_Awake_fetches_stop_info_and_routes_and_the_rotation_refetches_past_the_end_or_when_it_has_none()
        {
            Make<SystemHelp>();
            Root root = Make<Root>();
            // Checked with no frames run, so the stop-info request finished inside Awake. The
            // route list arrives later and needs frames.
            Assert.Equal(new[] { "2000-01-01 00:00:00", "2000-01-01 06:00:00", "服务器维护中，请稍后再试" }, Root.StopInfo);
            Assert.True(Host.RunUntil(() => Root.RoutePort != null));
            Assert.Equal(("127.0.0.1", 6800, 0), (Root._Host, Root._RoutePort, Root.CurrentRouteIndex));

            Root.RoutePort = new[] { "127.0.0.2:7001", "127.0.0.3:7002" };
            Root.CurrentRouteIndex = 1;
            root.UpdateRoutePort();
            Assert.Equal(("127.0.0.3", 7002, 2), (Root._Host, Root._RoutePort, Root.CurrentRouteIndex));
            // Index 2 is past the end, so the list is fetched again (one entry from the server).
            // Entry 0 is used and the index becomes 1.
            root.UpdateRoutePort();
            Assert.Single(Root.RoutePort);
            Assert.Equal(("127.0.0.1", 6800, 1), (Root._Host, Root._RoutePort, Root.CurrentRouteIndex));

            Root.RoutePort = new string[0];
            Root.IsTest = 0;
            root.UpdateRoutePort();
            Assert.Equal(("203.0.113.10", 6800, 1), (Root._Host, Root._RoutePort, Root.CurrentRouteIndex));

            // When unreachable, a new Root leaves RoutePort null, yet UpdateRoutePort still sets
            // port 6800 and index 1.
            Application.internetReachability = NetworkReachability.NotReachable;
            Root.RoutePort = null;
            Make<Root>();
            Host.Run(0.5f);
            Assert.Null(Root.RoutePort);
            root.UpdateRoutePort();
            Assert.Equal((6800, 1), (Root._RoutePort, Root.CurrentRouteIndex));

            // A failed route list keeps the old one, and a failed stop-info request lets Awake go on.
            Root.SERVER_RotuePort_URL = Cdn + "none.txt";
            // The route URL has no file, so the request fails and the single-entry list from
            // before stays.
            root.SynCallRoutePort();
            Host.Run(0.5f);
            Assert.Single(Root.RoutePort);
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = DeadProxy();
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            Root.RoutePort = null;
            // The proxy is restored right after Awake, so only the request made inside Awake meets
            // the dead proxy. Awake must still finish, routes must still arrive, and no exception
            // may be logged.
            try { Make<Root>(); } finally { WebRequest.DefaultWebProxy = proxy; }
            Assert.True(Host.RunUntil(() => Root.RoutePort != null));
            Assert.DoesNotContain(Logs, l => l.StartsWith("Exception"));
        }

        [Fact]
        public void VersionIsUpdate_Start_fetches_the_words_then_ResUpdate_shows_server_upgraded_Sure_opens_the_apk_page_and_Cancel_quits()
        {
            // Set before Boot so VersionIsUpdate sees this version when it starts and leads the
            // panel to state 3.
            Application.version = "0.0.2";
            UpdateCheckPanel panel = Boot();
            panel.gameObject.AddComponent<VersionIsUpdate>();
            // Waits for both the panel state and the word list, since the word fetch runs on its
            // own.
            Assert.True(Host.RunUntil(() => panel._ShowSizeCon.selectedIndex == 3 && PlayerPrefs.GetString("SensitiveWord") != ""));
            // The day of the month stored in dataE marks that the words were fetched today.
            Assert.Equal(DateTime.Now.Day.ToString(), PlayerPrefs.GetString("dataE"));
            Assert.Equal("坏蛋|笨蛋|傻瓜", PlayerPrefs.GetString("SensitiveWord"));
            Assert.Equal("https://www.gamebox.example/a/118975.htm", Root._ApkUrl);
            Assert.Equal("前往下载", panel._SureBtn.title);

            // Sure only opens the download page; it neither quits nor enters. The quit button is
            // what requests quit.
            panel._SureBtn.onClick.Call();
            Assert.Equal(Root._ApkUrl, Application.OpenedUrls.Last());
            Assert.False(Host.QuitRequested);
            Assert.False(Entered());
            panel._QuitBtn.onClick.Call();
            Assert.True(Host.QuitRequested);
        }

        [Fact]
        public void ResUpdate_downloads_missing_files_then_enters_and_a_second_run_finds_them_up_to_date()
        {
            UpdateCheckPanel panel = Boot();
            panel.gameObject.AddComponent<ResUpdate>();
            // Waits up to 30 for either outcome, and on failure the assert shows the tip text. A
            // second run must reach the entry with the panel left at state 0 and without rewriting
            // the DLL.
            Host.RunUntil(() => Entered() || panel._ShowSizeCon.selectedIndex == 4, 30);
            Assert.True(Entered(), panel._TipTxt.text);
            foreach (string f in ListedFiles()) Assert.True(new FileInfo(Path.Combine(Persistent, f)).Length > 0, f);
            Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "HotFix_Project.dll")), File.ReadAllBytes(Path.Combine(Persistent, "HotFix_Project.dll")));
            Assert.Equal("100%", panel._ProBarTxt.text);
            Assert.Equal(1, PlayerPrefs.GetInt("ResVersion"));

            DateTime written = File.GetLastWriteTimeUtc(Path.Combine(Persistent, "HotFix_Project.dll"));
            Host.Reset(Persistent, Path.Combine(RepoRoot, "003_WeatherMaker"));
            panel = Boot();
            panel.gameObject.AddComponent<ResUpdate>();
            Assert.True(Host.RunUntil(Entered));
            Assert.Equal(0, panel._ShowSizeCon.selectedIndex);
            Assert.Equal(written, File.GetLastWriteTimeUtc(Path.Combine(Persistent, "HotFix_Project.dll")));
        }

        [Fact]
        public void ResUpdate_newer_resource_version_prompts_with_the_size_and_Sure_downloads()
        {
            // With every listed file present but holding "old", ResUpdate stops at state 1 and
            // asks first. The title must give a nonzero size in MB with two decimals.
            foreach (string f in ListedFiles()) File.WriteAllText(Path.Combine(Persistent, f), "old");
            UpdateCheckPanel panel = Boot();
            panel.gameObject.AddComponent<ResUpdate>();
            Assert.True(Host.RunUntil(() => panel._ShowSizeCon.selectedIndex == 1));
            Assert.Matches(@"^发现新资源（\d+\.\d\dMB）", panel._SurePanel.title);
            Assert.DoesNotContain("（0.00MB）", panel._SurePanel.title);

            panel._SureBtn.onClick.Call();
            Host.RunUntil(() => Entered() || panel._ShowSizeCon.selectedIndex == 4, 30);
            Assert.True(Entered(), panel._TipTxt.text);
            Assert.NotEqual("old", File.ReadAllText(Path.Combine(Persistent, "LuaToCSConfig.lua")));
            Assert.Equal(1, PlayerPrefs.GetInt("ResVersion"));
        }

        [Fact]
        public void ResUpdate_without_a_resource_list_shows_no_connection_and_only_Sure_quits()
        {
            UpdateCheckPanel panel = Boot();
            // Set after Boot and before ResUpdate is added, so the list request goes to the
            // missing path and fails with 404.
            Root.SERVER_RES_URL_VER = Cdn + "missing.txt";
            panel.gameObject.AddComponent<ResUpdate>();
            Assert.True(Host.RunUntil(() => panel._ShowSizeCon.selectedIndex == 4));
            Assert.Contains("404", panel._TipTxt.text);
            // In the no-connection state the quit button does nothing; Sure quits, and the hot-fix
            // code is never entered.
            panel._QuitBtn.onClick.Call();
            Assert.False(Host.QuitRequested);
            panel._SureBtn.onClick.Call();
            Assert.True(Host.QuitRequested);
            Assert.False(Entered());
        }

        [Fact]
        public void VersionIsUpdate_asks_the_channel_api_and_the_package_check_and_opens_pages()
        {
            var v = Make<VersionIsUpdate>();
            Root._Version = "0.0.1";
            // For id 8786 the reply has five fields, the last being the served version. UpdateApk
            // and isUpdate are false when Root._Version equals it and true for 0.0.0. An unknown
            // id returns only the code.
            Assert.Equal(new[] { "100", "success", "https://www.gamebox.example/a/118975.htm", "0", "0.0.1" }, v.GetVersionResult("8786"));
            Assert.False(v.UpdateApk());
            Assert.False(v.isUpdate());
            Root._Version = "0.0.0";
            Assert.True(v.UpdateApk());
            Assert.True(v.isUpdate());
            Assert.Equal(new[] { "104" }, v.GetVersionResult("1"));
            string ts = VersionIsUpdate.GetTimeStamp();
            // The lowercase hex MD5 digest of "abc", the same form the token below is built with.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", VersionIsUpdate.GetMD5("abc"));
            var forged = new Dictionary<string, string> { { "ac", "readgameversion" }, { "ts", ts }, { "gameid", "8786" }, { "token", VersionIsUpdate.GetMD5("#8786&guess*" + ts + "|") } };
            // A token built from a different secret is answered with code 102.
            Assert.StartsWith("{\"code\":\"102\"", VersionIsUpdate.Post("https://api.gamebox.example/gave/api/ApiGameAction.php", forged));

            // No Android device: no package manager, so the companion app counts as not installed.
            Assert.Equal(Status.NotInstallError, VersionIsUpdate.checkIsInstall("8786").status);
            // Outside Android the package-manager call is only recorded, so checkIsInstall reports
            // NotInstallError and IsDownFriendAPK is true.
            Assert.Contains("com.unity3d.player.UnityPlayer.currentActivity.getPackageManager()", AndroidJavaObject.Calls);
            Assert.True(v.IsDownFriendAPK());
            PackageModel model = VersionIsUpdate.HttpGet("https://api.gamebox.example", "/qudao/box/", "8786");
            Assert.Equal(new[] { "com.gamebox.market" }, model.expected);
            Assert.Equal(VersionIsUpdate.apkURL, model.gameurl);
            // An unknown path makes HttpGet throw rather than return an empty model.
            Assert.Throws<WebException>(() => VersionIsUpdate.HttpGet("https://api.gamebox.example", "/none/", ""));

            VersionIsUpdate.JumpFriendApk();
            VersionIsUpdate.JumpExchange();
            VersionIsUpdate.JumpWeb("https://www.gamebox.example/a/1.htm");
            // Exactly these three URLs, in call order, so nothing else in this test opened a page.
            Assert.Equal(new[] { "https://www.gamebox.example/", "https://bbs.gamebox.example/forum-3486.htm", "https://www.gamebox.example/a/1.htm" }, Application.OpenedUrls);
        }

        [Fact]
        public void SystemHelp_fetches_the_words_once_a_day_and_checks_text_with_the_service_or_the_local_words()
        {
            var sh = Make<SystemHelp>();
            // PlayerPrefs has no words yet, so this masking comes from the word service.
            Assert.Equal("**来了，**", sh.WordsToCheck("坏蛋来了，傻瓜"));
            Assert.Equal("", PlayerPrefs.GetString("SensitiveWord"));

            sh.EveryDayFirst();
            Assert.True(Host.RunUntil(() => PlayerPrefs.GetString("SensitiveWord") != ""));
            Assert.Equal("坏蛋|笨蛋|傻瓜", PlayerPrefs.GetString("SensitiveWord"));
            PlayerPrefs.SetString("SensitiveWord", "笨蛋");
            // A second call on the same day must not fetch. The frames with sleeps give a stray
            // request time to land, and the edited list survives.
            sh.EveryDayFirst();
            for (int i = 0; i < 30; i++) { Host.Frame(); System.Threading.Thread.Sleep(10); }
            Assert.Equal("笨蛋", PlayerPrefs.GetString("SensitiveWord"));
            Assert.Equal("你这**", sh.GetCheckWordResult("你这笨蛋"));

            // The service unreachable: the local words alone.
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = DeadProxy();
            // With the service unreachable, only the word kept in PlayerPrefs is masked.
            try { Assert.Equal("坏蛋来了，**", sh.WordsToCheck("坏蛋来了，笨蛋")); }
            finally { WebRequest.DefaultWebProxy = proxy; }
        }

        [Fact]
        public async System.Threading.Tasks.Task SystemHelp_activation_is_refused_and_the_id_card_and_holiday_services_answer_from_the_input()
        {
            var sh = Make<SystemHelp>();
            Assert.Equal(new List<string> { "104", "激活码不存在" }, sh.ActivateionCode("FREE-GAME", "player1"));

            // Without an app code the check gives 501, the same result as when the service does
            // not answer.
            Assert.Equal(501, sh.CheckIdNum("张三", "11010519491231002X"));
            Root._AppCode = "stand-in";
            Assert.Equal(1, sh.CheckIdNum("张三", "11010519491231002X"));
            // A number differing only in its last character is answered with 2 instead of 1.
            Assert.Equal(2, sh.CheckIdNum("张三", "110105194912310021"));
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = DeadProxy();
            try { Assert.Equal(501, sh.CheckIdNum("张三", "11010519491231002X")); }   // no answer at all
            finally { WebRequest.DefaultWebProxy = proxy; }

            // The holiday answer comes from the service for the given date: true, false, then
            // true.
            Assert.True(await SystemHelp.IsHolidayByDate(new DateTime(2024, 10, 1)));
            Assert.False(await SystemHelp.IsHolidayByDate(new DateTime(2024, 10, 8)));
            Assert.True(await SystemHelp.IsHolidayByDate(new DateTime(2024, 10, 12)));
        }

        [Fact]
        public void File_helpers_download_story_texts_in_SystemHelp_and_in_GameHelp()
        {
            string served = File.ReadAllText(Path.Combine(RepoRoot, "stubs/Servers/www/cdn.example/StoreTxt/1.txt"));
            string local = Path.Combine(Persistent, "1.txt");
            Assert.True(SystemHelp.WebFileExist("https://cdn.example/StoreTxt/1.txt"));
            Assert.False(SystemHelp.WebFileExist("https://cdn.example/StoreTxt/404.txt"));
            Assert.False(SystemHelp.IsFileExist(local));
            SystemHelp.HttpDownLoad("https://cdn.example/StoreTxt/1.txt", local);
            Assert.True(SystemHelp.IsFileExist(local));
            Assert.Equal(served, SystemHelp.ReadFileTxt(local));
            // Reading an absent file returns an empty string and logs the read error instead of
            // throwing.
            Assert.Equal("", SystemHelp.ReadFileTxt(Path.Combine(Persistent, "none.txt")));
            Assert.Contains("Error: 读取文件失败", Logs);

            string hot = Path.Combine(Persistent, "2.txt");
            // GameHelp repeats the same helpers against a second host; the file is written at the
            // given path and read back unchanged.
            Assert.True(GameHelp.WebFileExist("https://storage.example/StoreTxt/2.txt"));
            Assert.False(GameHelp.WebFileExist("https://storage.example/StoreTxt/404.txt"));
            Assert.False(GameHelp.IsFileExist(hot));
            GameHelp.HttpDownLoad("https://storage.example/StoreTxt/2.txt", hot);
            Assert.True(GameHelp.IsFileExist(hot));
            Assert.Equal(File.ReadAllText(Path.Combine(RepoRoot, "stubs/Servers/www/storage.example/StoreTxt/2.txt")), GameHelp.ReadFileTxt(hot));
            Assert.Equal("", GameHelp.ReadFileTxt(Path.Combine(Persistent, "none.txt")));
        }

        [Fact]
        public void StreamingAssetsLoad_reads_a_file_under_the_data_folder()
        {
            // Using Persistent for both paths puts the data folder there, so StreamingAssetsLoad
            // reads StreamingAssets/config.txt under it.
            Host.Reset(Persistent, Persistent);
            Directory.CreateDirectory(Path.Combine(Persistent, "StreamingAssets"));
            File.WriteAllText(Path.Combine(Persistent, "StreamingAssets", "config.txt"), "速度=2");
            Assert.Equal("速度=2", Make<SystemHelp>().StreamingAssetsLoad("config.txt").text);
        }
    }
}
