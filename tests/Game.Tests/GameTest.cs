using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Each test starts the engine stand-in afresh, on its own persistentDataPath, with the game's
    /// data folder as dataPath, and keeps what the log printed.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        public static readonly string RepoRoot = FindRoot();
        protected readonly string Persistent;
        protected readonly List<string> Logs = new List<string>();

        protected GameTest()
        {
            Persistent = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            Host.Reset(Persistent, Path.Combine(RepoRoot, "003_WeatherMaker"));
            Application.logMessageReceived += (text, stack, type) => { lock (Logs) Logs.Add(type + ": " + text); };
        }

        /// <summary>A new GameObject carrying a new T.</summary>
        protected static T Make<T>(string name = null) where T : Component => new GameObject(name ?? typeof(T).Name).AddComponent<T>();

        /// <summary>Puts what the update check would have downloaded into persistentDataPath: the bundles, the Lua,
        /// StoryList.bytes and the hot-fix DLLs from the build.</summary>
        protected void InstallResources()
        {
            foreach (string dir in new[] { "003_WeatherMaker/AssetBundles", "003_WeatherMaker/Lua", "003_WeatherMaker/Resources/BinConfigData" })
                if (Directory.Exists(Path.Combine(RepoRoot, dir)))
                    foreach (string f in Directory.GetFiles(Path.Combine(RepoRoot, dir)))
                        File.Copy(f, Path.Combine(Persistent, Path.GetFileName(f)), true);
            foreach (string f in new[] { "ExcelData.dll", "HotFix_Project.dll", "HotFix_Project.pdb" })
                File.Copy(Path.Combine(AppContext.BaseDirectory, f), Path.Combine(Persistent, f), true);
        }

        public virtual void Dispose()
        {
            Host.Reset(Persistent);
            try { Directory.Delete(Persistent, true); } catch (IOException) { }
        }

        static string FindRoot()
        {
            string dir = AppContext.BaseDirectory;
            while (dir != null && !File.Exists(Path.Combine(dir, "Game.sln"))) dir = Path.GetDirectoryName(dir);
            return dir ?? throw new InvalidOperationException("Game.sln not found above " + AppContext.BaseDirectory);
        }
    }
}
