/*
 * Runs the Lua entry through AddLuaScript once the resources are installed. The checks cover what
 * the Lua side logs for a login, a second add, a forced collection, a missing entry file and story
 * text. SystemHelp.ReadStory sends that text from a local file, a download or neither.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LuaTests : GameTest
    {
        /// <summary>The Lua entry installed and AddLuaScript started, as ResUpdate leaves it.</summary>
        AddLuaScript StartLua()
        {
            InstallResources();
            var lua = Make<AddLuaScript>();
            // One frame lets AddLuaScript's Start load the entry script.
            Host.Frame();
            return lua;
        }

        [Fact]
        public void AddLuaScript_loads_the_entry_and_hands_logins_to_lua()
        {
            AddLuaScript lua = StartLua();
            Assert.Contains("Log: AddLuaScript", Logs);
            lua.Login("u1", "tk", "2", "7");
            Assert.Contains("Log: CTSAccountLogin\tu1\ttk\t2\t7", Logs);
            lua.LuaAdd();
            Assert.Equal(2, Logs.FindAll(l => l == "Log: AddLuaScript").Count);

            // LuaCollect is a private delegate field; invoking it yields an Action, and running
            // that must raise the generation-2 collection count.
            var collect = (Delegate)typeof(AddLuaScript).GetField("LuaCollect", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(lua);
            int collections = GC.CollectionCount(2);
            ((Action)collect.DynamicInvoke())();
            Assert.True(GC.CollectionCount(2) > collections);
        }

        [Fact]
        public void AddLuaScript_logs_a_missing_entry_as_the_missing_file()
        {
            Make<AddLuaScript>();
            Host.Frame();
            Assert.Contains(Logs, l => l.StartsWith("Exception: FileNotFoundException") && l.Contains("LuaToCSConfig.lua"));
        }

        [Fact]
        public void ReadStory_hands_local_downloaded_or_missing_text_to_lua()
        {
            StartLua();
            var help = Make<SystemHelp>();
            Root.STORY_LOCAL_RES_PATH = Persistent + "/";
            Root.STORY_SERVER_PATH = "https://cdn.example/StoreTxt/";
            File.WriteAllText(Persistent + "/2.txt", "local text");
            string served = File.ReadAllText(Path.Combine(RepoRoot, "stubs/Servers/www/cdn.example/StoreTxt/1.txt"));

            // Book 1 is downloaded from the server path and saved locally, book 2 is read from its
            // local file, and 404 has neither, so the fixed not-found text is what reaches Lua.
            foreach (var (book, text) in new[] { ("1", served), ("2", "local text"), ("404", "查无此书") })
            {
                help.ReadStory(book);
                Assert.True(Host.RunUntil(() => Logs.Contains("Log: CallLuaManager\tshuoshuren\t" + text), 10), book);
            }
            Assert.Equal(served, File.ReadAllText(Persistent + "/1.txt"));
        }
    }
}
