// Stand-in for the engine's player: sets the paths, builds the first scene and runs frames until Application.Quit or the time given.
using System;
using System.IO;
using System.Threading;
using FairyGUI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

public static class Program
{
    // UnityPlayer [--seconds N] [--data DIR]   (N: engine seconds, default 30; DIR: persistentDataPath)
    public static int Main(string[] args)
    {
        float seconds = 30f;
        string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        string data = Path.Combine(string.IsNullOrEmpty(home) ? Path.GetTempPath() : home, ".battlef");
        for (int i = 0; i < args.Length; i += 2)
        {
            if (args[i] == "--seconds" && i + 1 < args.Length) seconds = float.Parse(args[i + 1], System.Globalization.CultureInfo.InvariantCulture);
            else if (args[i] == "--data" && i + 1 < args.Length) data = Path.GetFullPath(args[i + 1]);
            else { Console.Error.WriteLine("usage: UnityPlayer [--seconds N] [--data DIR]"); return 2; }
        }
        string repo = AppContext.BaseDirectory;
        while (repo != null && !File.Exists(Path.Combine(repo, "Game.sln"))) repo = Path.GetDirectoryName(repo.TrimEnd(Path.DirectorySeparatorChar));
        if (repo == null) { Console.Error.WriteLine("Game.sln not found above " + AppContext.BaseDirectory); return 2; }

        Host.Reset(data, Path.Combine(repo, "003_WeatherMaker"));
        Application.version = "0.0.1";
        Application.identifier = "com.example.battlef";
        SceneManager.LoadScene("Logo");
        BuildFirstScene();
        SceneManager.sceneLoaded += (scene, mode) => { if (scene.name == "UpdateCheck") BuildUpdateCheck(); };

        while (!Host.QuitRequested && Time.unscaledTime < seconds - 1e-4f)
        {
            Host.Frame(1f / 60f);
            Thread.Sleep(1); // lets work on other threads (downloads, sockets) keep up with engine time
        }
        Console.WriteLine("[Player] stopped at " + Time.unscaledTime.ToString("0.00") + " s" + (Host.QuitRequested ? " (Application.Quit)" : " (time limit)"));
        return 0;
    }

    /// <summary>The scene's objects are built inactive, their fields set, then switched on, so Awake sees the fields as a loaded scene would.</summary>
    static void BuildFirstScene()
    {
        var logo = new GameObject("Logo");
        logo.SetActive(false);
        Panel(logo, "Logo");
        logo.AddComponent<LogoPanelManager>();

        var main = new GameObject("GameManager");
        main.SetActive(false);
        var help = main.AddComponent<SystemHelp>();
        help._DebugLog = help._DebugWarning = help._DebugError = help._DebugABLoad = help._DebugProName = help._DebugNetMessage = help._LuaDebug = true;
        foreach (Type t in new[] { typeof(DebugManager), typeof(SDKManager), typeof(ABLoad), typeof(AudioManager), typeof(NetEvent), typeof(NetTips), typeof(ExceptionHandlerManager), typeof(Root) })
            main.AddComponent(t);

        main.SetActive(true);
        logo.SetActive(true);
    }

    /// <summary>The scene UpdateCheck, built when the logo has loaded it.</summary>
    static void BuildUpdateCheck()
    {
        var check = new GameObject("UpdateCheck");
        check.SetActive(false);
        Panel(check, "UpdateCheck");
        check.AddComponent<VideoPlayer>();
        check.AddComponent<UpdateCheckPanel>();
        check.AddComponent<VersionIsUpdate>();
        check.SetActive(true);
    }

    static void Panel(GameObject go, string component)
    {
        var panel = go.AddComponent<UIPanel>();
        panel.packageName = "ResCommon";
        panel.componentName = component;
        panel.packagePath = "FUI/ResCommon";
    }
}
