/*
 * Drives the game's UI scripts frame by frame through the GameTest host. It covers the logo timer
 * and video callbacks that switch scenes, the update-check panel's progress, video and confirm
 * states, and the NPC view's info and button bookkeeping. It also covers SystemHelp's virtual-list
 * renderers and UI utilities, the FairyGUI loader that reads textures from asset bundles, and the
 * battle effect queue with its pool and Lua end callback. Most tests first install resources and
 * the common packages through FuiRoot. They then read results back from controllers, child texts,
 * loaders or the collected Logs.
 */
using System.Linq;
using FairyGUI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using XLua;
using Xunit;

namespace Game.Tests
{
    /// <summary>The UI jobs: logo, update check panel, NPC view, SystemHelp's UI helpers, the common packages and their loader, battle effects.</summary>
    public class UiTests : GameTest
    {
        /// <summary>What the game has once the resources are in: SystemHelp, ABLoad and Root.FUIRoot's packages.</summary>
        void FuiRoot()
        {
            // Resources must be in place before Root.FUIRoot adds the packages. _DebugError is
            // switched on so the error lines the tests look for get written.
            InstallResources();
            Make<SystemHelp>()._DebugError = true;
            Make<ABLoad>();
            Root.FUIRoot();
        }

        static UIPanel Panel(GameObject go, string package, string component, string path = null)
        {
            var p = go.AddComponent<UIPanel>();
            p.packageName = package; p.componentName = component; p.packagePath = path;
            return p;
        }

        [Fact]
        public void Logo_loads_the_next_scene_when_t0_ends_or_the_video_ends_or_fails()
        {
            var go = new GameObject("Logo");
            Panel(go, "ResCommon", "Logo");
            go.AddComponent<LogoPanelManager>();
            // The scene does not switch at 1.9 s but has switched to UpdateCheck by 2.1 s.
            Host.Run(1.9f);
            Assert.Equal("", SceneManager.GetActiveScene().name);
            Host.Run(0.2f);
            Assert.Equal("UpdateCheck", SceneManager.GetActiveScene().name);

            var logo = Make<LogoPanelManager>();
            logo._NextScene = "A";
            // Host.Call invokes the video callbacks directly. Both load _NextScene, and the error
            // callback logs the message first.
            Host.Call(logo, "EndReached", logo.gameObject.AddComponent<VideoPlayer>());
            Assert.Equal("A", SceneManager.GetActiveScene().name);
            logo = Make<LogoPanelManager>();
            logo._NextScene = "B";
            Host.Call(logo, "ErrorReceived", logo.gameObject.AddComponent<VideoPlayer>(), "bad clip");
            Assert.Equal("B", SceneManager.GetActiveScene().name);
            Assert.Contains("Error: 视频出错bad clip", Logs);
        }

        [Fact]
        public void UpdateCheckPanel_states_buttons_progress_and_video()
        {
            // Log output is needed below to count quit requests.
            Make<SystemHelp>()._DebugLog = true;
            var audio = Make<AudioManager>();
            audio._BGM = new GameObject("BGM");
            var bgm = audio._BGM.AddComponent<AudioSource>();
            // The 100-second clip keeps the BGM playing throughout the test.
            bgm.clip = new AudioClip { length = 100 };
            bgm.Play();
            var go = new GameObject("UpdateCheck");
            Panel(go, "ResCommon", "UpdateCheck", "FUI/ResCommon");
            go.AddComponent<VideoPlayer>();
            var p = go.AddComponent<UpdateCheckPanel>();
            Host.Frame();
            // After the first frame, the c1 controller is on page 1.
            Assert.Equal(1, p._This.GetController("c1").selectedIndex);
            // The progress text truncates: 0.456 is 45.6 %, shown as 45% rather than rounded to
            // 46%.
            p.SetProgress(0.456f);
            Assert.Equal("45%", p._ProBarTxt.text);
            // Negative progress clamps to 0 for both the bar and the text.
            p.SetProgress(-0.2f);
            Assert.Equal((0d, "0%"), (p._ProBar.value, p._ProBarTxt.text));
            p.SetTip("checking");
            Assert.Equal("checking", p._TipTxt.text);

            p._ConVideo.selectedIndex = 1;
            // PlayVideo pauses the BGM. About two seconds later the video ends, _ConVideo returns
            // to 0 and the BGM resumes.
            p.PlayVideo("Start");
            Assert.False(bgm.isPlaying);
            Host.Run(2.1f);
            Assert.Equal(0, p._ConVideo.selectedIndex);
            Assert.True(bgm.isPlaying);
            p.PlayVideo("Start");
            // The quit-video button stops playback at once and resumes the BGM.
            p._QuitVideo.onClick.Call();
            Assert.False(go.GetComponent<VideoPlayer>().isPlaying);
            Assert.True(bgm.isPlaying);

            // Counts quit requests through their log line.
            int quits() => Logs.Count(l => l == "Log: 开始退出游戏");

            // State 1 puts the size in the title, uses the confirm texts and shows the size row.
            p.ShowSurePanel(1, "12MB");
            Assert.Equal(("12MB", "确认", "确  定", 1), (p._SurePanel.title, p._SureTitle.text, p._SureBtn.title, p._ShowSizeCon.selectedIndex));
            // With a download URL set, state 3 turns the confirm button into a download link.
            // Clicking it opens the URL, hides the size row and does not quit.
            Root._ApkUrl = "https://cdn.example/game.apk";
            p.ShowSurePanel(3, "");
            Assert.Equal(("提示", "前往下载"), (p._SureTitle.text, p._SureBtn.title));
            p._SureBtn.onClick.Call();
            Assert.Equal(new[] { Root._ApkUrl }, Application.OpenedUrls);
            Assert.Equal((0, 0), (p._ShowSizeCon.selectedIndex, quits()));
            // State 5 shows its message, and its quit button does not quit. A following state 6
            // leaves the title texts as they were.
            p.ShowSurePanel(5, "install the friend app");
            p._QuitBtn.onClick.Call();
            p.ShowSurePanel(6, "ignored");
            Assert.Equal(("install the friend app", "提示", 0), (p._SurePanel.title, p._SureTitle.text, quits()));
            // The three clicks from here (state 5's confirm, then confirm and quit in state 3
            // without a URL) raise the quit count to 3.
            p._SureBtn.onClick.Call();
            Root._ApkUrl = "";
            p.ShowSurePanel(3, "");
            Assert.Equal("确认", p._SureTitle.text);
            p._SureBtn.onClick.Call();
            p._QuitBtn.onClick.Call();
            Assert.Equal(3, quits());
            // State 2 confirms itself: the controller goes back to 0 and the download is asked of ResUpdate (absent here).
            Assert.Throws<System.NullReferenceException>(() => p.ShowSurePanel(2, ""));
            Assert.Equal(0, p._ShowSizeCon.selectedIndex);
        }

        [Fact]
        public void Npc_keeps_its_infos_and_buttons_and_drives_its_view()
        {
            FuiRoot();
            var go = new GameObject("NPC");
            var npc = go.AddComponent<NPC>();
            npc._UIPanel = Panel(go, "Common", "NPC");
            // Before AwakeUI there is no view, so the call logs an error instead of failing.
            npc.SetUserName(1, "Ann");
            Assert.Contains("Error: npcui报空", Logs);
            npc.AwakeUI();
            // The first number is the id that GetNpcInfo and HasInHaveButton look up. The last two
            // become the next map id and block.
            npc.AddDefultInfo(7, "talk", 1, "Ann", "npc_01", "Talk", "c1", 1, 2, 3);
            npc.AddDefultInfo(8, "fight", 2, "Bob", "npc_02", "Fight", "c1", 1, -1, -1);
            Assert.False(npc.HaveButton());
            // AddHaveBtn takes an index into the infos, so 0 adds the first one, id 7.
            npc.AddHaveBtn(0);
            Assert.True(npc.HaveButton() && npc.HasInHaveButton(7) && !npc.HasInHaveButton(1));
            Info ann = npc.GetNpcInfo(7);
            Assert.Equal(("Ann", 2, 3), (ann._NpcName, ann._NextMapId, ann._NextMapBlock));
            Assert.Null(npc.GetNpcInfo(2));

            // SetDefultIcon(null) falls back to the first info's icon bundle and shows its
            // 128-wide texture. An empty string clears the texture.
            var icon = npc._UIPanel.ui.GetChild("icon").asLoader;
            npc.SetDefultIcon(null);
            Assert.Equal(("npc_01", 128), (icon.url, icon.texture.width));
            npc.SetDefultIcon("");
            Assert.Null(icon.texture);
            npc.SetMainSub(2);
            Assert.Equal(2, npc.GetMainSub());
            // An out-of-range sub index resets to 0.
            npc.SetMainSub(3);
            Assert.Equal(0, npc.GetMainSub());
            npc.SetUserName(1, "Ann");
            npc.SetUserName(0, "Bob");
            // Index 1 writes the name and selects page 1. Index 0 selects page 0 but leaves the
            // earlier name in n4.
            Assert.Equal((0, "Ann"), (npc._UIPanel.ui.GetController("user").selectedIndex, npc._UIPanel.ui.GetChild("n4").asLabel.title));
            // SetBlock also sets the panel's sorting order.
            npc.SetBlock(4);
            Assert.Equal((4, 4), (npc._Block, npc._UIPanel.sortingOrder));

            npc._NoBtnInfo = ann;
            // Removing the info held as _NoBtnInfo clears that field as well.
            npc.RemoveHaveBtn(ann);
            Assert.Null(npc._NoBtnInfo);
            Assert.False(npc.HaveButton());
            npc.RemoveDefultInfo(ann);
            Assert.Null(npc.GetNpcInfo(7));
            npc.AddHaveBtn(0);
            // ClearNPCS empties both the infos and the button list.
            npc.ClearNPCS();
            Assert.Empty(npc._NPCS);
            Assert.False(npc.HaveButton());
        }

        /// <summary>
        /// Walks a slash path through nested components, skipping empty segments. C, Tex and Clip
        /// read a controller index, a loader's texture width, or whether a loader holds a movie
        /// clip.
        /// </summary>
        static GObject At(GObject o, string path) => path.Split('/', System.StringSplitOptions.RemoveEmptyEntries).Aggregate(o, (x, n) => x.asCom.GetChild(n));
        static int C(GObject o, string con) => o.asCom.GetController(con).selectedIndex;
        static int Tex(GObject o, string path) => At(o, path).asLoader.texture.width;
        static bool Clip(GObject o, string path) => At(o, path).asLoader.movieClip != null;

        [Fact]
        public void SystemHelp_virtual_lists_render_their_infos()
        {
            FuiRoot();
            SystemHelp h = SystemHelp._Instance;
            // Builds a virtual list with the given item, lets the setter hook its renderer and
            // data, and returns the first rendered row.
            GObject Row(string item, System.Action<GList> set) { var l = new GList { defaultItem = "ui://Common/" + item }; l.SetVirtual(); set(l); return l.GetChildAt(0); }

            h.AddFGUIInfoList(h._VirList = h.CreateFGUIInfo(), 2, 1, "npc_01", "Sword", "ui://MovieClips/Boom", "", "99", "", 1, 3, 1);
            h.AddFGUIInfoListExtra(h._VirList, 0, 1, 0);
            h.AddFGUIInfoList(h._VirList2 = h.CreateFGUIInfo(), 1, 0, "ui://MovieClips/Boom", "Shield", "", "", "", "", 0, 0, 0);
            // Through this aliasing, kind 3 and the rows that embed icons from these lists show
            // the first entry's name, Sword.
            h._VirList3 = h._VirList4 = h._VirList;
            GObject r = Row("IconItem", l => h.SetVirtualList(l, 1)), b = At(r, "BaseIcon");
            // Each rendered row keeps its info object itself as data.
            Assert.Same(h._VirList[0], r.data);
            Assert.Equal((1, "99", "Sword", "Sword", 2, 0, 3, 1), (C(r, "ShowPrice"), At(r, "Name").text, At(r, "Lv").text, b.text, C(b, "ShowType"), C(b, "Suit"), C(b, "Star"), C(b, "Red")));
            Assert.True(Tex(b, "icon") == 128 && Clip(b, "LV"));
            r = Row("SlotItem", l => h.SetVirtualList(l, 2));
            Assert.True(At(r, "Icon/BaseIcon").text == "Shield" && Clip(r, "Icon/BaseIcon/icon"));
            Assert.Equal("Sword", At(Row("SlotItem", l => h.SetVirtualList(l, 3)), "Icon/BaseIcon").text);
            h.AddMailInfoList(h._MailList = h.CreateMailInfo(), "Gift", "10:00", 1, 0);
            r = Row("MailItem", l => h.SetVirtualList(l, 4));
            Assert.Equal(("Gift", "10:00", 1, "Sword"), (r.text, At(r, "GetTime").text, C(r, "Read"), At(r, "Icon/BaseIcon").text));
            h.AddBattleInfoList(h._BattleList = h.CreateBattleInfo(), false, "hit", 5, 0, 7);
            r = Row("BattleItem", l => h.SetVirtualList(l, 5));
            // The three numbers are joined with slashes. title2 carries the message followed by
            // two newlines.
            Assert.Equal(("5/0/7", 1, 1, "hit", "hit\n\n"), (At(r, "Cao").text, C(r, "ShowCao"), C(r, "ShowIsPlayer"), At(r, "title").text, At(r, "title2").text));
            h.AddBattlePassInfoList(h._BattlePassList = h.CreateBattlePassInfo(), 3, 2, 1, 1);
            r = Row("PassItem", l => h.SetVirtualList(l, 6));
            Assert.Equal(("3", 2, "Sword", "Shield"), (At(r, "title").text, C(r, "State"), At(r, "Icon1/BaseIcon").text, At(r, "Icon2/BaseIcon").text));
            h.AddRoleIconInfoList(h._RoleIconList = h.CreateRoleIconInfo(), 1, false, "Lv 5", 1, "");
            r = Row("RoleItem", l => h.SetVirtualList(l, 7));
            Assert.Equal((1, true, "Sword"), (C(r, "Grey"), At(r, "Icon").grayed, At(r, "Icon/BaseIcon").text));

            h.AddChatInfoList(h._ChatInfoList = h.CreateChatInfoList(), 1, "p1", "Ann", "hello", "npc_01", "12:00", 1, "", "");
            // Here the content is a bundle name, so it renders as the Face texture on Type page 1,
            // and the head icon is a movie clip.
            h.AddChatInfoList(h._ChatInfoList, 2, "p2", "Bob", "npc_01", "ui://MovieClips/Boom", "12:01", 0, "Hero", "");
            r = Row("ChatItem", h.SetVirtualListChat);
            Assert.True(r.text == "hello" && At(r, "T_1").text == "hello" && Tex(r, "HeadIcon/icon") == 128);
            // The second row is reached through the list that holds the first.
            r = r.parent.GetChildAt(1);
            Assert.Equal((1, 128, true, "Bob", "12:01", "Hero"), (C(r, "Type"), Tex(r, "Face"), Clip(r, "HeadIcon/icon"), At(r, "nickname").text, At(r, "time").text, At(r, "PlayerTitle").text));
            h.AddFaceInfoList(h._FaceInfoList = h.CreateFaceInfoList(), 1, "ui://MovieClips/Boom", "smile");
            r = Row("FaceItem", h.SetVirtualListFace);
            Assert.True(r.text == "smile" && Clip(r, "icon"));
            h.AddTalkHistoryInfoList(h._TalkHistoryInfoList = h.CreateTalkHistoryInfoList(), "Ann", "Hi", 1, "npc_01");
            r = Row("TalkItem", h.SetVirtualListTalkHistory);
            Assert.Equal(("Ann", "Hi", 1, 128), (r.text, At(r, "title1").text, C(r, "Type"), Tex(r, "icon")));
            h.AddStoryInfoList(h._StoryInfoList = h.CreateStoryInfoList(), 0, "Tale", "Ann", 9);
            r = Row("StoryItem", h.SetVirtualListStoryList);
            Assert.Equal(("Tale", "Ann", "9"), (r.text, At(r, "By").text, At(r, "Hot").text));
            h.AddSkillInfoList(h._SkillInfoList = h.CreateSkillInfoList(), 1, "Fire", "burns", "npc_01", "ui://MovieClips/Boom");
            r = Row("SkillItem", h.SetVirtualListSkill);
            Assert.Equal(("burns", "Fire", 128, true), (r.text, At(r, "Name").text, Tex(r, "icon"), Clip(r, "Rank/icon")));
            h.AddSkinInfoList(h._SkinInfoList = h.CreateSkinInfoList(), 1, "", "npc_01", "Red", 300, 2);
            r = Row("SkinItem", h.SetVirtualListSkin);
            // The price is rendered as text, and the last number selects the State page.
            Assert.Equal(("Red", "300", 2, 128), (r.text, At(r, "Price").text, C(r, "State"), Tex(r, "icon")));
        }

        [Fact]
        public void SystemHelp_ui_helpers_format_gestures_writer_and_screen_points()
        {
            SystemHelp h = Make<SystemHelp>();
            // Pairs are split on commas and colons. The trailing comma yields no empty pair.
            var d = h.FormatVirtualString("类型:a,号码:b,");
            Assert.Equal(new[] { "类型=a", "号码=b" }, d.Select(p => p.Key + "=" + p.Value));
            GObject o = new GButton();
            // Each gesture setter returns a gesture bound to the object passed in.
            Assert.True(h.SetLongPressGesture(o).host == o && h.SetSwipeGesture(o).host == o && h.SetPinchGesture(o).host == o && h.SetRotationGesture(o).host == o);

            var txt = new GTextField();
            // With frames of 0.06 s, three frames show one character and seven frames show the
            // whole string. Once the text is complete, isActive is cleared.
            h.StartEffect();
            for (int i = 0; i < 3; i++) { Host.Frame(0.06f); h.OnStartWriter(txt, "abc"); }
            Assert.Equal("a", txt.text);
            for (int i = 0; i < 4; i++) { Host.Frame(0.06f); h.OnStartWriter(txt, "abc"); }
            Assert.Equal("abc", txt.text);
            Assert.False(SystemHelp.isActive);

            var cam = Make<Camera>();
            Vector3 v = h.WorldToFGUIScreenPoint(cam, new Vector3(1, 2, 0));
            Assert.True(Mathf.Abs(v.x - 1068) < 0.01f && Mathf.Abs(v.y - 324) < 0.01f);
            // Up-right comes out as −45° and down-right as −135°.
            Assert.Equal(-45f, h.AutoOrientation(Vector2.zero, new Vector2(10, 10)), 3);
            Assert.Equal(-135f, h.AutoOrientation(Vector2.zero, new Vector2(10, -10)), 3);
            // Scaling GRoot changes the angle, so the scale is restored in finally for later
            // tests.
            GRoot.inst.scale = new Vector2(2, 2);
            try { Assert.Equal(45f, h.AutoOrientation(new Vector2(10, 10), new Vector2(0, 40)), 3); }
            finally { GRoot.inst.scale = Vector2.one; }
        }

        [Fact]
        public void FUIRoot_adds_the_common_packages_and_loaders_show_bundle_textures_again_after_unload_all()
        {
            FuiRoot();
            Assert.True(new[] { "Common", "Sounds", "MovieClips" }.All(n => UIPackage.GetByName(n) != null));
            Assert.Equal("Font/SimHei", UIConfig.defaultFont);
            var view = UIPackage.CreateObject("Common", "NPC").asCom;
            // The NPC view's icon child is a MELNOTIXLoader, which takes its texture from the
            // asset bundle named by abName.
            var loader = Assert.IsType<MELNOTIXLoader>(view.GetChild("icon"));
            loader.abName = "npc_01";
            loader.url = "npc_01";
            Assert.Equal(128, loader.texture.width);
            // A successful load is recorded in ABLoad.
            Assert.True(ABLoad._Instance.IsGLoadContains("npc_01"));
            loader.abName = "none";
            // Clearing the url first makes the next assignment count as a change, so the load runs
            // again. With a bundle name that holds nothing, it logs an error and leaves no
            // texture.
            loader.url = "";
            loader.url = "npc_01";
            Assert.Null(loader.texture);
            Assert.Contains("Error: AB包的npc_01/none都是空的", Logs);
            // An unknown url also leaves no texture.
            loader.url = "no_such_bundle";
            Assert.Null(loader.texture);

            // After every bundle is unloaded, loading the same bundle again still works.
            ABLoad._Instance.UnLoadAllAssetBundles();
            loader.abName = "npc_01";
            loader.url = "npc_01";
            Assert.Equal(128, loader.texture.width);
        }

        /// <summary>A battle scene's effect manager with the Lua end callback and the common packages.</summary>
        BattleEffectManager Battle()
        {
            FuiRoot();
            // The Lua CallBackSpineEnd prints its arguments, so each call leaves a log line that
            // Ends counts by its fixed text.
            AddLuaScript.luaEnv = new LuaEnv();
            AddLuaScript.luaEnv.DoString("function CallBackSpineEnd(...) print('CallBackSpineEnd', ...) end");
            var m = Make<BattleEffectManager>();
            m._MovieClip.Add(1);
            // The frame lets the manager's start-up run before Insert is used.
            Host.Frame();
            return m;
        }
        int Ends() => Logs.Count(l => l.Contains("CallBackSpineEnd") && l.Contains("播放结束"));

        [Fact]
        public void BattleEffects_show_in_turn_after_the_next_ones_delay_and_reuse_pooled_panels()
        {
            var m = Battle();
            // Arguments: player flag, page, package URL, message, icon, time scale, and a delay
            // string. The first effect shows at once.
            m.Insert(true, 0, "ui://Common/Skill", "Slash", "t0", 1f, "1", "");
            m.Insert(false, 1, "ui://Common/Hit", "Boom", "ui://MovieClips/Boom", 2f, "0.5", "");
            m.Insert(true, 2, "ui://Common/Skill", "Again", "t0", 0.5f, "0.2", "");
            // Only one effect is on screen while the others wait.
            GameObject first = m._List.Single();
            var fx = first.GetComponent<BattleEffect>();
            Assert.Equal((0, 0, "Slash"), (fx._IsPlayer.selectedIndex, fx._Page.selectedIndex, fx._EffectIcon.component.GetChild("title").text));
            // By 0.45 s the first effect is done, and its panel is deactivated and pooled.
            Host.Run(0.45f);
            Assert.Empty(m._List);
            Assert.Same(first, m._Pool.Single());
            Assert.False(first.activeSelf);
            // The pooled GameObject is reused for the second effect, which applies its own player
            // flag, page, message and time scale.
            Host.Run(0.6f);
            Assert.Same(first, m._List.Single());
            Assert.Equal((1, 1, "Boom", 2f), (fx._IsPlayer.selectedIndex, fx._Page.selectedIndex, fx._EffectIcon.component.GetChild("title").text, fx._Loader2.movieClip.timeScale));
            // The third effect goes into _NotWait and shows alongside the second, making two
            // panels.
            Host.Run(0.2f);
            Assert.Equal(2, m._List.Count);
            Assert.Equal("Again", m._NotWait.Single()._Msg);
            Assert.Equal(0, Ends());
            // Once the queue drains, both panels sit in the pool and the Lua end callback has
            // fired once, not once per effect.
            Host.Run(1f);
            Assert.Empty(m._List);
            Assert.Equal(2, m._Pool.Count);
            Assert.Empty(m._NotWait);
            Assert.Equal(1, Ends());
        }

        [Fact]
        public void BattleEffects_StopAllCor_stops_the_waiting_queue_so_the_next_starts_clean()
        {
            var m = Battle();
            m.Insert(true, 0, "ui://Common/Skill", "A", "t0", 1f, "1", "");
            Host.Run(0.2f);
            // StopAllCor clears the shown and non-waiting lists and pools the panel.
            m.StopAllCor();
            Assert.True(m._List.Count == 0 && m._NotWait.Count == 0 && m._Pool.Count == 1);
            // The new effect runs its full course. At 1 s it is still in _NotWait with no end
            // callback, and by 1.6 s it has ended once, so the stopped effect left nothing
            // pending.
            m.Insert(true, 0, "ui://Common/Skill", "B", "t0", 1f, "1.5", "");
            Host.Run(1f);
            Assert.Equal("B", m._NotWait.Single()._Msg);
            Assert.Equal(0, Ends());
            Host.Run(0.6f);
            Assert.Empty(m._NotWait);
            Assert.Equal(1, Ends());
        }
    }
}
