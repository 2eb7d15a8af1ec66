// Stands in for the game's servers: starts the loopback web proxy and the game server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

public static class Program
{
    // Where cdn.example/BFluffy/<file> is looked up before www/, relative to the repo root.
    static readonly string[] ResDirs =
    {
        "003_WeatherMaker/AssetBundles",
        "003_WeatherMaker/Lua",
        "003_WeatherMaker/Resources/BinConfigData",
        "002_HotFixProject/bin/Debug/net10.0",
    };

    // Servers [--port N] [--res DIR]... [--game-port N]   (port also from env SERVERS_WEB_PORT; 0 or none: a free port;
    // game port: default the one in www/cdn.example/BFluffy/RoutePort.txt)
    static void Main(string[] args)
    {
        string dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "ca", "ca.pem")))
            dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar)) ?? throw new Exception("stubs/Servers not found");

        int port = int.TryParse(Environment.GetEnvironmentVariable("SERVERS_WEB_PORT"), out int p) ? p : 0;
        int gamePort = int.Parse(File.ReadAllText(Path.Combine(dir, "www/cdn.example/BFluffy/RoutePort.txt")).Split(';')[0].Split(':')[1]);
        var res = new List<string>();
        for (int i = 0; i < args.Length; i += 2)
        {
            if (args[i] == "--port") port = int.Parse(args[i + 1]);
            else if (args[i] == "--res") res.Add(Path.GetFullPath(args[i + 1]));
            else if (args[i] == "--game-port") gamePort = int.Parse(args[i + 1]);
            else throw new ArgumentException("unknown option " + args[i]);
        }
        Console.WriteLine("proxy " + StartWeb(dir, res, port));

        // ---- game server stand-in (KCP on UDP, at the address in www/cdn.example/BFluffy/RoutePort.txt) ----
        gamePort = GameServer.Start(Path.Combine(dir, "player.json"), gamePort).Port;
        Console.WriteLine("game udp 127.0.0.1:" + gamePort);
        // -------------------------------------------------------------------------------------------------

        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>Starts the web proxy of the stubs/Servers folder serversDir on port (0: a free one), serving the CDN's
    /// resources from res (none: the repo's resource folders); answers the proxy url for HTTPS_PROXY/HTTP_PROXY.</summary>
    public static string StartWeb(string serversDir, List<string> res = null, int port = 0)
    {
        string repo = Path.GetFullPath(Path.Combine(serversDir, "..", ".."));
        if (res == null || res.Count == 0)
            res = new List<string>(Array.ConvertAll(ResDirs, d => Path.Combine(repo, d)));
        return "http://127.0.0.1:" + WebProxy.Start(serversDir, res.ToArray(), port);
    }
}
