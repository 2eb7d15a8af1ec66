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
