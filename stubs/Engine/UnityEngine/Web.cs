// Stand-in for the engine's web requests (UnityWebRequest, WWW): real requests over HttpClient; file:// reads the file.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>Runs one request on a worker thread; the game polls it.</summary>
    internal sealed class WebFetch
    {
        /// <summary>
        /// Requests here give up after 30 seconds, while UnityWebRequest by default sets no
        /// timeout.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        readonly Task task;
        public byte[] Data;
        public string Error;
        public long Code;
        public WebFetch(string url)
        {
            task = Task.Run(async () =>
            {
                try
                {
                    if (url.StartsWith("file://"))
                    {
                        string path = new Uri("file:///" + url.Substring(7).TrimStart('/')).LocalPath; // the engine takes file:////abs too
                        if (File.Exists(path)) { Data = File.ReadAllBytes(path); Code = 200; }
                        else { Error = "Cannot connect to destination host"; Data = new byte[0]; }
                        return;
                    }
                    using var msg = new HttpRequestMessage(HttpMethod.Get, url);
                    using HttpResponseMessage res = await client.SendAsync(msg);
                    Code = (long)res.StatusCode;
                    Data = await res.Content.ReadAsByteArrayAsync();
                    if (!res.IsSuccessStatusCode) Error = "HTTP/1.1 " + Code + " " + res.ReasonPhrase;
                }
                catch (Exception e) { Error = e.InnerException?.Message ?? e.Message; Data = new byte[0]; }
            });
        }
        public bool IsDone => task.IsCompleted;
        public void Wait() => task.Wait();
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        internal WebFetch fetch;
        public string url { get; set; }
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();
        UnityWebRequest(string url) { this.url = url; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            fetch = new WebFetch(url);
            downloadHandler.fetch = fetch;
            var op = new UnityWebRequestAsyncOperation();
            op.done = () => fetch.IsDone;
            return op;
        }
        public bool isDone => fetch != null && fetch.IsDone;
        public string error => isDone ? fetch.Error : null;
        /// <summary>
        /// This does nothing in the stub, while the real Dispose releases the request and its
        /// handlers.
        /// </summary>
        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class DownloadHandler
    {
        internal WebFetch fetch;
        public byte[] data => fetch != null && fetch.IsDone ? fetch.Data : null;
        public string text => data == null ? null : System.Text.Encoding.UTF8.GetString(data);
    }
}

namespace UnityEngine
{
    /// <summary>A request that starts when made; a coroutine (or a busy loop) waits for isDone.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly WebFetch fetch;
        public WWW(string url) { fetch = new WebFetch(url); }
        public bool isDone => fetch.IsDone;
        public override bool keepWaiting => !isDone;
        public string error { get { if (!isDone) return null; return fetch.Error; } }
        public byte[] bytes { get { fetch.Wait(); return fetch.Data; } }
        public string text => System.Text.Encoding.UTF8.GetString(bytes);
        public void Dispose() { }
    }
}
