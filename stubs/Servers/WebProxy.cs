// Stands in for the web: an HTTP proxy on 127.0.0.1 that ends TLS itself and answers from stubs/Servers.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

// One request as the proxy read it: Host without port, Path without query, Form = query + url-encoded body.
class Request
{
    public string Method, Target, Host, Path, Query = "";
    public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    public Dictionary<string, string> Form = new Dictionary<string, string>();
    public byte[] Body = new byte[0];

    public string Header(string name) => Headers.TryGetValue(name, out string v) ? v : "";
    public string F(string name) => Form.TryGetValue(name, out string v) ? v : "";

    public void AddForm(string s)
    {
        foreach (string pair in s.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            int i = pair.IndexOf('=');
            Form[WebUtility.UrlDecode(i < 0 ? pair : pair.Substring(0, i))] = i < 0 ? "" : WebUtility.UrlDecode(pair.Substring(i + 1));
        }
    }
}

class Reply
{
    public int Code;
    public string Type;
    public byte[] Body;
    public Reply(int code, string type, byte[] body) { Code = code; Type = type; Body = body; }
    public static Reply Text(string s, int code = 200) => new Reply(code, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(s));
    public static Reply Json(string s) => new Reply(200, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(s));
}

static class WebProxy
{
    public static string Dir, Www;
    static string[] resRoots;
    static X509Certificate2 ca;
    static readonly ConcurrentDictionary<string, X509Certificate2> leaves = new ConcurrentDictionary<string, X509Certificate2>();

    /// <summary>Listens on 127.0.0.1:port (0: a free one) and answers on background threads; returns the port.</summary>
    public static int Start(string serversDir, string[] res, int port)
    {
        Dir = serversDir;
        Www = Path.Combine(serversDir, "www");
        resRoots = res;
        ca = X509Certificate2.CreateFromPemFile(Path.Combine(serversDir, "ca", "ca.pem"), Path.Combine(serversDir, "ca", "ca.key"));
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                TcpClient c = listener.AcceptTcpClient();
                new Thread(() => Serve(c)) { IsBackground = true }.Start();
            }
        }) { IsBackground = true }.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    static void Serve(TcpClient client)
    {
        using (client)
        {
            try
            {
                Stream s = client.GetStream();
                Request r = ReadRequest(s, null);
                if (r != null && r.Method == "CONNECT")
                {
                    string host = r.Target.Split(':')[0].ToLowerInvariant();
                    Write(s, "HTTP/1.1 200 Connection established\r\n\r\n");
                    var ssl = new SslStream(s);
                    ssl.AuthenticateAsServer(Leaf(host));
                    s = ssl;
                    r = ReadRequest(s, host);
                }
                if (r == null) return;
                Reply a = Answer(r);
                Console.WriteLine(r.Method + " " + r.Host + r.Path + " -> " + a.Code);
                // Every reply closes the connection, so one connection carries a single request,
                // or a CONNECT and then one request, unlike an HTTP/1.1 proxy that keeps
                // connections open; the reason phrase is "Error" for every code besides 200 and
                // 404.
                Write(s, "HTTP/1.1 " + a.Code + " " + (a.Code == 200 ? "OK" : a.Code == 404 ? "Not Found" : "Error") +
                    "\r\nContent-Type: " + a.Type + "\r\nContent-Length: " + a.Body.Length + "\r\nConnection: close\r\n\r\n");
                if (r.Method != "HEAD") s.Write(a.Body, 0, a.Body.Length);
                s.Flush();
            }
            catch (Exception e)
            {
                Console.WriteLine("proxy: " + e.Message);
            }
        }
    }

    static void Write(Stream s, string text)
    {
        byte[] b = Encoding.ASCII.GetBytes(text);
        s.Write(b, 0, b.Length);
    }

    /// <summary>Reads the head (and a Content-Length body); tunnelHost is the CONNECT host, null for plain requests.</summary>
    static Request ReadRequest(Stream s, string tunnelHost)
    {
        var head = new List<byte>();
        while (head.Count < 4 || head[head.Count - 1] != '\n' || head[head.Count - 3] != '\n')
        {
            int b = s.ReadByte();
            if (b < 0) return null;
            head.Add((byte)b);
        }
        string[] lines = Encoding.UTF8.GetString(head.ToArray()).Split("\r\n");
        string[] first = lines[0].Split(' ');
        var r = new Request { Method = first[0].ToUpperInvariant(), Target = first[1] };
        for (int k = 1; k < lines.Length; k++)
        {
            int i = lines[k].IndexOf(':');
            if (i > 0) r.Headers[lines[k].Substring(0, i).Trim()] = lines[k].Substring(i + 1).Trim();
        }
        if (r.Method == "CONNECT") return r;

        string target = r.Target;
        if (target.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
        {
            var u = new Uri(target);
            r.Host = u.Host;
            target = u.PathAndQuery;
        }
        else r.Host = tunnelHost ?? r.Header("Host").Split(':')[0];
        r.Host = r.Host.ToLowerInvariant();
        int q = target.IndexOf('?');
        r.Path = q < 0 ? target : target.Substring(0, q);
        if (q >= 0) r.Query = target.Substring(q + 1);
        r.AddForm(r.Query);

        // Only a Content-Length body is read here; a chunked body, which HTTP/1.1 allows, is left
        // unread, so its fields never reach Form.
        if (int.TryParse(r.Header("Content-Length"), out int len) && len > 0)
        {
            if (r.Header("Expect").Equals("100-continue", StringComparison.OrdinalIgnoreCase)) Write(s, "HTTP/1.1 100 Continue\r\n\r\n");
            r.Body = new byte[len];
            s.ReadExactly(r.Body, 0, len);
            r.AddForm(Encoding.UTF8.GetString(r.Body));
        }
        return r;
    }

    static Reply Answer(Request r)
    {
        // Methods besides GET, HEAD and POST get 405 here, where a real proxy would pass them on
        // to the server.
        if (r.Method != "GET" && r.Method != "HEAD" && r.Method != "POST") return Reply.Text("method not allowed", 405);
        Func<Request, Reply> service = WebServices.Find(r.Host, r.Path);
        if (service != null) return service(r);
        string file = FindFile(r.Host, Uri.UnescapeDataString(r.Path).TrimStart('/'));
        if (file == null) return Reply.Text("not found", 404);
        string type = file.EndsWith(".txt") ? "text/plain; charset=utf-8" : file.EndsWith(".json") ? "application/json" : "application/octet-stream";
        return new Reply(200, type, File.ReadAllBytes(file));
    }

    /// <summary>cdn.example/BFluffy/&lt;file&gt; comes first from the resource roots; everything else from www/&lt;host&gt;/&lt;path&gt;.</summary>
    public static string FindFile(string host, string rel)
    {
        if (host == "cdn.example" && rel.StartsWith("BFluffy/"))
        {
            string name = rel.Substring("BFluffy/".Length);
            if (name.Length > 0 && name.IndexOfAny(new[] { '/', '\\' }) < 0)
                foreach (string root in resRoots)
                    if (File.Exists(Path.Combine(root, name))) return Path.Combine(root, name);
        }
        string full = Path.GetFullPath(Path.Combine(Www, host, rel));
        return full.StartsWith(Www + Path.DirectorySeparatorChar) && File.Exists(full) ? full : null;
    }

    /// <summary>A certificate for host (SAN, serverAuth), signed by the stand-in CA, made once per host.</summary>
    static X509Certificate2 Leaf(string host)
    {
        return leaves.GetOrAdd(host, h =>
        {
            using (ECDsa key = ECDsa.Create(ECCurve.NamedCurves.nistP256))
            {
                var req = new CertificateRequest("CN=" + h, key, HashAlgorithmName.SHA256);
                var san = new SubjectAlternativeNameBuilder();
                if (IPAddress.TryParse(h, out IPAddress ip)) san.AddIpAddress(ip); else san.AddDnsName(h);
                req.CertificateExtensions.Add(san.Build());
                req.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
                req.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature, true));
                req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                req.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(ca, true, false));
                DateTimeOffset from = DateTimeOffset.UtcNow.AddDays(-1) < ca.NotBefore ? ca.NotBefore : DateTimeOffset.UtcNow.AddDays(-1);
                DateTimeOffset to = DateTimeOffset.UtcNow.AddYears(1) > ca.NotAfter ? ca.NotAfter : DateTimeOffset.UtcNow.AddYears(1);
                using (X509Certificate2 cert = req.Create(ca, from, to, RandomNumberGenerator.GetBytes(16)))
                using (X509Certificate2 withKey = cert.CopyWithPrivateKey(key))
                    // SslStream on Linux wants a key it can export: go through PKCS#12 once.
                    return X509CertificateLoader.LoadPkcs12(withKey.Export(X509ContentType.Pkcs12), null, X509KeyStorageFlags.Exportable);
            }
        });
    }
}
