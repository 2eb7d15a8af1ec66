/*
 * Runs StoryView end to end as the game does. Open boots the main components to the login scene,
 * starts GameServer on a per-test copy of player.json, connects the network layer to its port and
 * adds the view through HotFixHelp. The tests click FairyGUI children by path and wait on the host
 * loop with RunUntil. They check controller pages, list rows, Lua calls seen in the log, and how
 * often each message name reached the server. Reply calls the view's private answer handlers with
 * hand-built ProtocolBytes to reach answers the server never gives. Dispose closes the connection,
 * stops the server and resets the static flags the boot changed.
 */
extern alias servers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using FairyGUI;
using HotFix_Project;
using MELNOTIX;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using GameServer = servers::GameServer;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>
    /// The storyteller view as the game runs it: booted to the login scene, connected to the game-server stand-in,
    /// opened through HotFixHelp and clicked. The data are the shipped StoryList.bytes (1 山中小庙 by the player
    /// 10001 himself, 2 小狐狸看云, 3 城南旧事 not public) and the server's player.json, changed per test.
    /// </summary>
    public class StoryViewTests : GameTest
    {
        /// <summary>
        /// got collects the name of each message the server receives. It is filled from the
        /// server's Received event, hence the lock here and in Count.
        /// </summary>
        GameServer server;
        readonly List<string> got = new List<string>();
        StoryView view;
        GComponent ui;

        public override void Dispose()
        {
            // Cleaning the shared connection and the static logging and platform flags lets the
            // next test boot from scratch.
            Singleton<Connection>.Instance.Clean();
            server?.Stop();
            Debuger.EnableLog = Debuger.EnableSave = false;
            Root._IsAndroid = false;
            base.Dispose();
        }

        /// <summary>Boots the game to the login scene (hot-fix domain, Lua, network layer) against a server whose
        /// player.json is changed by <paramref name="data"/>, then opens the view with the coins, return panel and stage.</summary>
        void Open(string coin, string panel, string stage, Action<JsonNode> data = null)
        {
            InstallResources();
            // The repository's player.json is edited by the test's callback and written to
            // Persistent, so each test runs the server on its own data.
            JsonNode json = JsonNode.Parse(File.ReadAllText(Path.Combine(RepoRoot, "stubs/Servers/player.json")));
            data?.Invoke(json);
            File.WriteAllText(Path.Combine(Persistent, "player.json"), json.ToJsonString());
            server = GameServer.Start(Path.Combine(Persistent, "player.json"), 0);
            server.Received += (c, ch, name) => { lock (got) got.Add(name); };
            // Root._IsAndroid is set for the boot and reset in Dispose.
            Root._IsAndroid = true;
            // Clearing HotFixEnter._Instance lets the newly added HotFixEnter take the instance.
            HotFixEnter._Instance = null;
            var main = new GameObject("Main");
            // The main object survives the scene loads of the boot.
            Object.DontDestroyOnLoad(main);
            main.AddComponent<SystemHelp>();
            main.AddComponent<ABLoad>();
            main.AddComponent<AudioManager>();
            main.AddComponent<NetEvent>();
            main.AddComponent<AddLuaScript>();
            main.AddComponent<HotFixEnter>();
            // The connection is opened only once RunUntil has seen LoginScene become active.
            Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "LoginScene"));
            NetMgr._SrvConn.ConnectServer("127.0.0.1", server.Port);

            // Init hands InitStory the coins, the return panel and the stage along with fixed
            // values. Brush and 2 show up later in the copy confirmation text.
            Init(coin, panel, stage);
            var go = new GameObject("Story");
            go.AddComponent<UIPanel>();
            // AddStoryView.Add attaches StoryView to the UIPanel object, and its _UI is the root
            // that Child walks.
            HotFixHelp._Instance.GetClassMeth("AddStoryView", "Add", go);
            view = go.GetComponent<StoryView>();
            ui = view._UI;
            Host.Frame();
        }

        static void Init(string coin, string panel, string stage) =>
            HotFixHelp._Instance.GetClassMeth("AddStoryView", "InitStory", coin, "Nick", "7", "Brush", "2", panel, stage);
        void Reenable(string coin, string panel, string stage)
        {
            // Disabling, re-initialising and enabling again makes the view pick up the new coins,
            // panel and stage.
            view.gameObject.SetActive(false);
            Init(coin, panel, stage);
            view.gameObject.SetActive(true);
        }

        /// <summary>
        /// Child follows a slash path from the root through nested components, for example
        /// Panel1/List.
        /// </summary>
        GObject Child(string path) => path.Split('/').Aggregate((GObject)ui, (o, n) => o.asCom.GetChild(n));
        void Click(string path) => Child(path).onClick.Call();
        int Page(string controller) => ui.GetController(controller).selectedIndex;
        GList List => Child("Panel1/List").asList;
        /// <summary>
        /// Each row reads as title|By text|Hot text.
        /// </summary>
        string[] Rows() => Enumerable.Range(0, List.numChildren).Select(i => List.GetChildAt(i).text + "|" + List.GetChildAt(i).asCom.GetChild("By").text + "|" + List.GetChildAt(i).asCom.GetChild("Hot").text).ToArray();
        int Count(string name) { lock (got) return got.Count(g => g == name); }
        /// <summary>
        /// Waits until this exact line, a tab-separated call name and arguments, appears in the
        /// log.
        /// </summary>
        bool Lua(string line) => Host.RunUntil(() => Logs.Contains("Log: " + line));

        /// <summary>Clicks row i and waits for the story to show.</summary>
        void Read(int i)
        {
            // Clicking Panel2/Quit first leaves any open story, so Read works from both the list
            // and the reader.
            Click("Panel2/Quit");
            List.GetChildAt(i).onClick.Call();
            Assert.True(Host.RunUntil(() => Page("ShowStory") == 1 && !Child("Wait").visible));
        }

        /// <summary>Local copies of the stories, read before any download.</summary>
        void Local(params int[] ids) { foreach (int id in ids) File.WriteAllText(Path.Combine(Persistent, id + ".txt"), "local text " + id); }

        /// <summary>Hands the view an answer that the server stand-in never gives: the name, then the ints.</summary>
        void Reply(string method, string name, params int[] ints)
        {
            // The packet carries the name first and then each int, in the order the handler reads
            // them.
            var p = new ProtocolBytes();
            p.AddString(name);
            foreach (int i in ints) p.AddInt(i);
            // The answer handlers are private, so they are found by reflection and given the
            // packet.
            typeof(StoryView).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(view, new object[] { p });
        }

        [Fact]
        public void Enter_lists_own_stories_at_stage_1_and_asks_the_fee_at_stage_2()
        {
            // At stage 1 the list is asked for once with HaveStory and once with HRewardStory, and
            // shows one row with the wait indicator gone.
            Open("1500", "", "1");
            Assert.True(Host.RunUntil(() => List.numChildren == 1));
            Assert.Equal(new[] { "城南旧事|城里说书人|0" }, Rows());
            Assert.Equal((1, 1, 1, false), (Count("HaveStory"), Count("HRewardStory"), Page("ShowStage"), Child("Wait").visible));

            // At stage 2 the sure panel opens on page 1 showing the fee and the coins, 100/900/.
            Reenable("900", "", "2");
            Assert.Equal((2, 1, 0), (Page("ShowStage"), Page("SurePanel"), Page("ShowStory")));
            Assert.Equal("100/900/", Child("SurePanel/title").text);

            // Stage 0 shows the menu. Btn_2 asks for the fee, and Btn_1 opens the stage 1 list
            // without another HaveStory request.
            Reenable("800", "", "0");
            Assert.Equal((0, 0), (Page("ShowStage"), Page("SurePanel")));
            Click("Btn_2");
            Assert.Equal((1, "100/800/"), (Page("SurePanel"), Child("SurePanel/title").text));
            Click("Btn_1");
            Assert.Equal((1, 1), (Page("ShowStage"), List.numChildren));
            Assert.Equal(1, Count("HaveStory"));
        }

        [Fact]
        public void Entering_the_module_charges_the_fee_and_ranks_the_public_stories()
        {
            // The cached coins, 50, are below the fee of 100, so the tip shows and the sure panel
            // closes.
            Open("50", "", "2", d => { d["player"]["coins"] = 150; d["ranks"] = new JsonObject { ["1"] = 0, ["2"] = 5 }; });
            Click("SurePanel/Sure");
            Assert.True(Lua("CallLuaShowTip\t1\t银两不足"));
            Assert.Equal(0, Page("SurePanel"));

            Reenable("150", "", "2");
            Click("SurePanel/Sure");
            // With 150 the fee is paid and Lua gets the remaining 50. The public stories come back
            // sorted by rank, so story 2 with 5 comes first.
            Assert.True(Lua("SendCoin\t50\t进入说书人"));
            Assert.True(Host.RunUntil(() => List.numChildren == 2));
            Assert.Equal(new[] { "小狐狸看云|河畔说书人|5", "山中小庙|山间说书人|0" }, Rows());
            // StoryUN and StoryEnter each reached the server once.
            Assert.Equal((2, 1, 1), (Page("ShowStage"), Count("StoryUN"), Count("StoryEnter")));

            // The cached coins (from Lua) pass the check, the server's do not.
            Reenable("150", "", "2");
            // The server now holds 50 coins and refuses. Only StoryEnter is sent this time.
            Click("SurePanel/Sure");
            Assert.True(Lua("CallLuaShowTip\t2\t银两不足！！！"));
            Assert.Equal((1, 2), (Count("StoryUN"), Count("StoryEnter")));
            // The two hand-made answers reach the two error tips that carry the same bracketed
            // code.
            Reply("StoryEnterBack", "StoryEnter", 1, 0);
            Assert.Contains("Log: CallLuaShowTip\t2\t数据发生错误\n[1102110101011]", Logs);
            Reply("StoryEnterBack", "StoryEnter", 0);
            Assert.Contains("Log: CallLuaShowTip\t2\t发生错误\n[1102110101011]", Logs);
        }

        [Fact]
        public void Reading_shows_a_local_a_downloaded_an_empty_or_a_missing_story()
        {
            Open("1500", "", "2");
            // Story 2 has a local copy. Story 1 has none, so it is downloaded from the storage
            // folder and saved in Persistent.
            Local(2);
            Click("SurePanel/Sure");
            Assert.True(Host.RunUntil(() => List.numChildren == 2));

            Read(0);
            string served = File.ReadAllText(Path.Combine(RepoRoot, "stubs/Servers/www/storage.example/StoreTxt/1.txt"));
            Assert.Equal(("山中小庙", "山间说书人", served), (Child("Panel2/BookName").text, Child("Panel2/ByName").text, Child("Panel2/Txt").text));
            Assert.Equal(served, File.ReadAllText(Path.Combine(Persistent, "1.txt")));
            // A story read for the first time offers both Copy and Pay.
            Assert.True(Child("Panel2/Copy").visible && Child("Panel2/Pay").visible);
            Assert.True(Lua("CallYuedu\t1"));

            Read(1);
            Assert.Equal(("小狐狸看云", "local text 2"), (Child("Panel2/BookName").text, Child("Panel2/Txt").text));
            Assert.True(Child("Panel2/Copy").visible);
            Assert.False(Child("Panel2/Pay").visible); // rewarded before, says the server
            Assert.True(Lua("CallYuedu\t2"));
            // An empty local file shows as empty text and hides both offers.
            File.WriteAllText(Path.Combine(Persistent, "2.txt"), "");
            Read(1);
            Assert.Equal("", Child("Panel2/Txt").text);
            Assert.False(Child("Panel2/Copy").visible || Child("Panel2/Pay").visible);

            // Btn_1 switches to the stage 1 list, whose only row is story 3. It is not public, so
            // the missing-book text shows and nothing is saved.
            Click("Btn_1");
            Read(0);
            Assert.Equal(("城南旧事", "查无此书"), (Child("Panel2/BookName").text, Child("Panel2/Txt").text));
            Assert.False(Child("Panel2/Copy").visible || Child("Panel2/Pay").visible);
            Assert.Contains("Log: CallLuaShowTip\t1\t这本书不见了\n试试别的书本", Logs);
            Assert.False(File.Exists(Path.Combine(Persistent, "3.txt")));
        }

        [Fact]
        public void Copying_gives_the_item_once_and_not_for_own_work()
        {
            // Emptying owned makes the copy offer available.
            Open("1500", "", "2", d => d["player"]["owned"] = new JsonArray());
            Local(1, 2);
            Click("SurePanel/Sure");
            Assert.True(Host.RunUntil(() => List.numChildren == 2));

            Read(1);
            Assert.True(Child("Panel2/Copy").visible);
            // Copy opens sure page 2 with the text 1/Brush/2. Sure grants item 2001 through Lua
            // and hides the offer, which stays hidden on rereading.
            Click("Panel2/Copy");
            Assert.Equal((2, "1/Brush/2"), (Page("SurePanel"), Child("SurePanel/title").text));
            Click("SurePanel/Sure");
            Assert.True(Lua("ToGetAwardItems\t2001\t0\t说书人誊抄"));
            Assert.Contains("Log: CallLuaShowTip\t2\t购买成功", Logs);
            Assert.False(Child("Panel2/Copy").visible);
            Read(1);
            Assert.False(Child("Panel2/Copy").visible);

            // Own work: the selected story is recorded, so the offer stays away and the owned list has no blank row.
            Read(0);
            Assert.True(Child("Panel2/Copy").visible);
            Click("Panel2/Copy");
            Click("SurePanel/Sure");
            Assert.True(Lua("CallLuaShowTip\t2\t无法誊抄自己的作品"));
            Assert.False(Child("Panel2/Copy").visible);
            Read(0);
            Assert.False(Child("Panel2/Copy").visible);
            Click("Btn_1");
            // The stage 1 list now shows both recorded stories with their hot values.
            Assert.Equal(new[] { "小狐狸看云|河畔说书人|0", "山中小庙|山间说书人|12" }, Rows());

            // Answers 0, 2 and 3 each show their own tip. Skip(2) passes over the two tips shown
            // earlier in this test.
            Reply("CopyStoryBack", "StoryCopy", 0);
            Reply("CopyStoryBack", "StoryCopy", 2);
            Reply("CopyStoryBack", "StoryCopy", 3);
            Assert.Equal(new[] { "玩家数据错误", "已经购买过", "消耗不足" }, Logs.Where(l => l.StartsWith("Log: CallLuaShowTip\t2\t")).Skip(2).Select(l => l.Split('\t')[2]));
            // StoryCopy reached the server once for each Sure.
            Assert.Equal(2, Count("StoryCopy"));
        }

        [Fact]
        public void Rewarding_pays_the_author_once_and_not_oneself()
        {
            // Emptying rewarded makes Pay available for both stories.
            Open("1500", "", "2", d => d["player"]["rewarded"] = new JsonArray());
            Local(1, 2);
            Click("SurePanel/Sure");
            Assert.True(Host.RunUntil(() => List.numChildren == 2) && Lua("SendCoin\t1400\t进入说书人"));

            Read(1);
            Assert.True(Child("Panel2/Pay").visible);
            Click("Panel2/Pay");
            // Pay opens sure page 4 with the reward of 1000 against 1400 coins. Sure leaves 400
            // and hides the offer.
            Assert.Equal((4, "1000/1400/"), (Page("SurePanel"), Child("SurePanel/title").text));
            Click("SurePanel/Sure");
            Assert.True(Lua("SendCoin\t400\t说书人打赏"));
            Assert.Contains("Log: CallLuaShowTip\t1\t打赏成功", Logs);
            Assert.False(Child("Panel2/Pay").visible);
            Read(1);
            Assert.False(Child("Panel2/Pay").visible);

            // With 400 left, the second reward is refused before anything is sent, so StoryReward
            // reached the server only once.
            Read(0);
            Click("Panel2/Pay");
            Click("SurePanel/Sure");
            Assert.Contains("Log: CallLuaShowTip\t1\t银两不足", Logs);
            Assert.Equal(1, Count("StoryReward"));

            // Cached coins above the server's: the server answers own work first. The story is recorded.
            Reenable("5000", "", "0");
            Read(0);
            Assert.True(Child("Panel2/Pay").visible);
            Click("Panel2/Pay");
            Click("SurePanel/Sure");
            Assert.True(Lua("CallLuaShowTip\t2\t无法打赏自己的作品"));
            Assert.False(Child("Panel2/Pay").visible);
            Read(0);
            Assert.False(Child("Panel2/Pay").visible);

            // The int lists 1,1,0 and 1,1,1,0 reach the already-rewarded and not-enough tips, and
            // a lone 0 reaches the error tip with its code.
            Reply("RewardStoryBack", "StoryReward", 1, 1, 0);
            Reply("RewardStoryBack", "StoryReward", 1, 1, 1, 0);
            Reply("RewardStoryBack", "StoryReward", 0);
            Assert.Equal(new[] { "已经打赏过", "银两不足！！！", "发生错误\n[1102110101021]" }, Logs.Where(l => l.StartsWith("Log: CallLuaShowTip\t2\t")).Skip(1).Select(l => l.Split('\t')[2]));
        }

        [Fact]
        public void Quitting_and_cancelling_go_back_and_disabling_resets()
        {
            // With a return panel set, Panel1/Quit asks Lua to show MainPanel and stays on stage
            // 1.
            Open("1500", "MainPanel", "1");
            Assert.True(Host.RunUntil(() => List.numChildren == 1));
            Read(0);
            Click("Panel2/Quit");
            Assert.Equal((0, 1), (Page("ShowStory"), Page("ShowStage")));
            Click("Panel1/Quit");
            Assert.True(Lua("CallLuaShowPanel\tMainPanel"));
            Assert.Equal(1, Page("ShowStage"));

            // Without a return panel, the same quit goes back to stage 0.
            Init("1500", "", "1");
            Read(0);
            Click("Panel1/Quit");
            Assert.Equal((0, 0), (Page("ShowStory"), Page("ShowStage")));

            Click("Btn_2");
            Assert.Equal(1, Page("SurePanel"));
            // Cancel closes the sure panel and leaves the static _StoryStage at 0.
            Click("SurePanel/Cancel");
            Assert.Equal((0, 0, 0), (Page("SurePanel"), Page("ShowStage"), StoryView._StoryStage));

            Click("Btn_1");
            Read(0);
            // Disabling the view resets the ShowStory and ShowStage pages to 0.
            view.enabled = false;
            Assert.Equal((0, 0), (Page("ShowStory"), Page("ShowStage")));
        }
    }
}
