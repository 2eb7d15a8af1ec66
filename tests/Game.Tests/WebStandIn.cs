extern alias servers;
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Game.Tests
{
    /// <summary>Starts the web stand-in in the test process before any test, and points the proxy settings at it
    /// (HttpClient reads them once per process). SSL_CERT_FILE comes from the run settings (Game.Tests.csproj).</summary>
    static class WebStandIn
    {
        public static string Proxy;

        [ModuleInitializer]
        internal static void Start()
        {
            Proxy = servers::Program.StartWeb(Path.Combine(GameTest.RepoRoot, "stubs", "Servers"));
            Environment.SetEnvironmentVariable("HTTPS_PROXY", Proxy);
            Environment.SetEnvironmentVariable("HTTP_PROXY", Proxy);
        }
    }
}
