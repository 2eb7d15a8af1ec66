/*
 * Exercises the HotFix_Project boot: HotFixEnter loads the built HotFix_Project.dll into an
 * ILRuntime AppDomain and adds hot managers to the persistent Main object, while HotFixEnter and
 * HotFixHelp reach hot types, methods and instances by name. The tests share static singletons
 * such as HotFixEnter._Instance and GameManager._Instance and static fields such as StoryView's.
 * Tests that boot null the instances they check before building Main. Dispose removes the update
 * listeners and clears the shared connection, the Debuger flags and Root._IsAndroid before the
 * base reset.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using ExcelData;
using HotFix_Project;
using ILRuntime.CLR.TypeSystem;
using ILRuntime.Runtime.Intepreter;
using MELNOTIX;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    public class HotFixTests : GameTest
    {
        /// <summary>
        /// Counters bumped by the GlobalEvent listeners; the AppMain test compares them before and
        /// after two frames.
        /// </summary>
        int updates, fixedUpdates;
        void CountUpdate() => updates++;
        void CountFixedUpdate() => fixedUpdates++;

        public override void Dispose()
        {
            // GlobalEvent's events are reached through the type, so these listeners outlive the
            // test unless removed here.
            GlobalEvent.onUpdate.RemoveListener(CountUpdate);
            GlobalEvent.onFixedUpdate.RemoveListener(CountFixedUpdate);
            // The connection is a process-wide singleton; Clean drops any link a boot opened so
            // the next test starts unconnected.
            Singleton<Connection>.Instance.Clean();
            Debuger.EnableLog = Debuger.EnableSave = false;
            Root._IsAndroid = false;
            base.Dispose();
        }

        /// <summary>The first scene's persistent object, as far as the hot-fix boot needs it.</summary>
        static GameObject Main()
        {
            var go = new GameObject("Main");
            // DontDestroyOnLoad keeps Main alive across the LoginScene load in the AppMain test.
            Object.DontDestroyOnLoad(go);
            SystemHelp help = go.AddComponent<SystemHelp>();
            help._DebugLog = help._DebugError = true;
            go.AddComponent<ABLoad>();
            return go;
        }

        /// <summary>A HotFixEnter whose domain holds the built hot-fix DLL, as LoadHotFixAssembly leaves it.</summary>
        static HotFixEnter Enter()
        {
            var go = new GameObject("Enter");
            // The object is inactive so the added HotFixEnter does not run its own Awake boot; the
            // domain is loaded by hand instead.
            go.SetActive(false);
            HotFixEnter._Instance = go.AddComponent<HotFixEnter>();
            HotFixEnter._Instance._HotEnterMain = new ILRuntime.Runtime.Enviorment.AppDomain();
            // LoadAssembly gets no symbol stream and no symbol reader provider, so no pdb is read
            // here.
            HotFixEnter._Instance._HotEnterMain.LoadAssembly(new MemoryStream(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "HotFix_Project.dll"))), null, null);
            return HotFixEnter._Instance;
        }

        [Fact]
        public void HotFixEnter_loads_the_hot_domain_and_starts_the_hot_managers()
        {
            // The boot reads StoryList.bytes from persistentDataPath, so the installed copy is
            // overwritten with a one-item list; GameManager's Excel data must then return item 4
            // named "Tale".
            InstallResources();
            var list = new StoryList();
            list.Dict[4] = new StoryListItem { id = 4, name = "Tale", read = 1 };
            using (FileStream fs = File.Create(Path.Combine(Persistent, "StoryList.bytes"))) new BinaryFormatter().Serialize(fs, list);
            // Android mode is on; the debug-port assertion below expects port 0 under it.
            Root._IsAndroid = true;
            // Nulling the singletons makes the instances checked afterwards the ones this boot
            // created on Main.
            HotFixEnter._Instance = null;
            GameManager._Instance = null;
            SceneManagers._Instance = null;
            UserDataManager._Instance = null;
            GameObject main = Main();

            HotFixEnter enter = main.AddComponent<HotFixEnter>();
            // ScreenClickEffectManager appearing on Main is the sign that the boot, which spans
            // frames, has finished.
            Assert.True(Host.RunUntil(() => main.GetComponent<ScreenClickEffectManager>() != null));

            Assert.Same(enter, HotFixEnter._Instance);
            Assert.Same(typeof(StoryView), enter._HotEnterMain.LoadedTypes["HotFix_Project.StoryView"].TypeForCLR);
            Assert.Equal(0, enter._HotEnterMain.DebugService.Port);   // a release player opens no debug port
            Assert.Equal(2, enter._HotEnterMain.Redirections.Count);
            Assert.Same(main, HotFixHelp._Instance.gameObject);
            Assert.NotNull(main.GetComponent<RegistHotMainBeHaviour>());
            Assert.Same(main, GameManager._Instance.gameObject);
            Assert.Equal("Tale", GameManager._Instance._ExcelDataManager.GetStoryListItemByID(4).name);
            Assert.Same(main, SceneManagers._Instance.gameObject);
            Assert.Same(main, UserDataManager._Instance.gameObject);
            Assert.NotNull(main.GetComponent<AppMain>());
            // Awake and OnEnable of RegistHotMainBeHaviour log on add, in that order; its Start
            // line appears only after the next frame.
            Assert.Equal(new[] { "Error: Awake 测试", "Log: OnEnable" }, Logs.Where(l => l.Contains("Awake 测试") || l == "Log: OnEnable"));
            Host.Frame();
            Assert.Contains("Error: start 初始化", Logs);
            Assert.DoesNotContain(Logs, l => l.StartsWith("Exception"));
        }

        [Fact]
        public void HotFixEnter_logs_a_missing_hot_dll_and_starts_nothing()
        {
            InstallResources();
            // Without the dll and pdb the load fails: an error line is logged just before the load
            // message, and neither HotFixHelp nor AppMain is added.
            File.Delete(Path.Combine(Persistent, "HotFix_Project.dll"));
            File.Delete(Path.Combine(Persistent, "HotFix_Project.pdb"));
            HotFixEnter._Instance = null;
            GameObject main = Main();

            main.AddComponent<HotFixEnter>();
            Assert.True(Host.RunUntil(() => Logs.Contains("Log: HotFix_Project加载出错")));
            // Running a little longer lets any late component add or exception show up.
            Host.Run(0.2f);

            int at = Logs.IndexOf("Log: HotFix_Project加载出错");
            Assert.StartsWith("Error: ", Logs[at - 1]);
            Assert.DoesNotContain(Logs, l => l.StartsWith("Exception"));
            Assert.Null(main.GetComponent<HotFixHelp>());
            Assert.Null(main.GetComponent<AppMain>());
        }

        [Fact]
        public void Root_adds_one_HotFixEnter_and_a_second_one_destroys_its_object()
        {
            var holder = new GameObject("Root");
            holder.SetActive(false);
            Root root = holder.AddComponent<Root>();
            // Two calls on an inactive holder still leave a single HotFixEnter.
            root.AddHotFixEnter();
            root.AddHotFixEnter();
            HotFixEnter first = Assert.Single(holder.GetComponents<HotFixEnter>());
            HotFixEnter._Instance = first;

            // With _Instance already set, a second HotFixEnter destroys its own GameObject on its
            // first frame and _Instance keeps the first.
            HotFixEnter second = Make<HotFixEnter>("Second");
            Host.Frame();

            Assert.True(second.gameObject == null);
            Assert.Same(first, HotFixEnter._Instance);
        }

        [Fact]
        public void HotFixEnter_reaches_hot_classes_methods_and_instances_by_name()
        {
            HotFixEnter enter = Enter();
            IType story = enter.HotClass("AddStoryView");
            Assert.Same(typeof(AddStoryView), story.TypeForCLR);
            // Methods are matched by name and parameter count: InitStory takes 7, so asking for 6
            // returns null.
            Assert.NotNull(enter.HotMethByClass(story, "InitStory", 7));
            Assert.Null(enter.HotMethByClass(story, "InitStory", 6));
            // HotInistClass returns an ILTypeInstance whose CLRInstance is a C.
            Assert.IsType<C>(((ILTypeInstance)enter.HotInistClass("C")).CLRInstance);

            // ClickSound needs an AudioManager with effects on; with no Click clip it logs the
            // error asserted below.
            AudioManager audio = Main().AddComponent<AudioManager>();
            audio._IsEffect = true;
            enter.HotStartMeth("GameHelp", "ClickSound");
            Assert.Contains("Error: Error:sound,Click的文件为空", Logs);
        }

        [Fact]
        public void HotFixHelp_GetClassMeth_sets_the_story_statics_and_adds_one_view()
        {
            HotFixHelp help = Enter().gameObject.AddComponent<HotFixHelp>();
            // The seven strings land in StoryView's statics, with coin, item id, item count and
            // stage parsed to ints: "150" becomes 150, "7" becomes 7.
            help.GetClassMeth("AddStoryView", "InitStory", "150", "Nick", "7", "Brush", "2", "MainPanel", "1");
            Assert.Equal((150, "Nick", 7, "Brush", 2), (StoryView._Coin, StoryView._NickName, StoryView._ItemId, StoryView._ItemName, StoryView._ItemCount));
            Assert.Equal(("MainPanel", 1), (StoryView._ReturnPanel, StoryView._StoryStage));

            var shelf = new GameObject("Shelf");
            shelf.SetActive(false);
            // The shelf stays inactive so StoryView's lifecycle does not run; a repeated Add still
            // leaves one component.
            help.GetClassMeth("AddStoryView", "Add", shelf);
            help.GetClassMeth("AddStoryView", "Add", shelf);
            Assert.Single(shelf.GetComponents<StoryView>());

            // The hot method's own exception reaches the caller; fields set before it stay changed.
            Assert.Throws<FormatException>(() => help.GetClassMeth("AddStoryView", "InitStory", "9", "Other", "x", "", "", "", ""));
            // Coin 9 and name "Other" were assigned before "x" failed to parse as the item id, so
            // the item id keeps 7 from the earlier call.
            Assert.Equal((9, "Other", 7), (StoryView._Coin, StoryView._NickName, StoryView._ItemId));
        }

        [Fact]
        public void HotFixHelp_GetClassMeth2_hands_both_strings_to_the_hot_method()
        {
            HotFixHelp help = Enter().gameObject.AddComponent<HotFixHelp>();
            File.WriteAllText(Path.Combine(Persistent, "1.txt"), "story");
            // A file url for an existing file, and a copy target that must not be created.
            string url = new Uri(Path.Combine(Persistent, "1.txt")).AbsoluteUri, local = Path.Combine(Persistent, "copy.txt");

            // GameHelp.HttpDownLoad takes only web urls: a file url is not an HttpWebRequest.
            Assert.Throws<InvalidCastException>(() => help.GetClassMeth2("GameHelp", "HttpDownLoad", ref url, ref local));
            Assert.False(File.Exists(local));
        }

        [Fact]
        public void AppMain_opens_the_network_starts_the_debuger_and_loads_LoginScene()
        {
            InstallResources();
            GameObject main = Main();
            DateTime before = DateTime.Now;
            GlobalEvent.onUpdate.AddListener(CountUpdate);
            GlobalEvent.onFixedUpdate.AddListener(CountFixedUpdate);

            main.AddComponent<AppMain>();
            Assert.Contains("Log: 实例化了呀", Logs);
            // AppMain's start continues over frames until LoginScene is the active scene.
            Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "LoginScene"));

            Assert.InRange(MELNOTIXTime.DateTimeAppStart, before, DateTime.Now);
            // The Debuger writes exactly one log file into DebugerLog under persistentDataPath.
            Assert.Single(Directory.GetFiles(Path.Combine(Persistent, "DebugerLog")));
            int u = updates, f = fixedUpdates;
            Host.Frame();
            Host.Frame();
            // Each frame raises GlobalEvent's update and fixed update once, so two frames add two
            // to each count.
            Assert.Equal((u + 2, f + 2), (updates, fixedUpdates));
            Assert.True(main);
        }

        [Fact]
        public void SceneManagers_checks_each_frame_until_the_asked_scene_is_active()
        {
            var go = new GameObject("Hot");
            Object.DontDestroyOnLoad(go);
            SceneManagers scenes = go.AddComponent<SceneManagers>();
            // The private _IsCheckScene flag is read by reflection.
            FieldInfo checking = typeof(SceneManagers).GetField("_IsCheckScene", BindingFlags.Instance | BindingFlags.NonPublic);

            // Asking for None while another scene is active sets the flag, which stays set across
            // frames until None is actually loaded; the next frame then clears it.
            scenes.LoadNextScene(SceneNameType.None);
            Host.Frame();
            Host.Frame();
            Assert.True((bool)checking.GetValue(scenes));

            SceneManager.LoadScene("None");
            Host.Frame();
            Assert.False((bool)checking.GetValue(scenes));
        }
    }
}
