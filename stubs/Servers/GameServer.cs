// Stands in for the game server: KCP over UDP on 127.0.0.1 (the project's own Kcp.cs), a player per connection from player.json, the story protocols.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using MELNOTIX;

public class GameServer
{
    class Player { public string id; public int coins, itemId, items; public List<string> owned, rewarded; }
    class Data { public Player player; public int enter, reward, copy; public Dictionary<string, int> ranks; }
    class Session { public uint conv; public Kcp kcp; public Data data; public byte[] stream = new byte[0]; public long seen; }

    readonly Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
    readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
    readonly string dataFile;
    readonly Thread thread;
    volatile bool running = true;
    public int Port { get; }
    /// <summary>Each request handled: the connection's conv, the frame's channel and the protocol name (server thread).</summary>
    public event Action<uint, int, string> Received;

    GameServer(string dataFile, int port)
    {
        this.dataFile = dataFile;
        socket.Bind(new IPEndPoint(IPAddress.Loopback, port));
        Port = ((IPEndPoint)socket.LocalEndPoint).Port;
        thread = new Thread(Loop) { IsBackground = true, Name = "GameServer" };
        thread.Start();
    }

    /// <summary>Listens on 127.0.0.1:port (0: a free port); each new connection starts from the player in dataFile.</summary>
    public static GameServer Start(string dataFile, int port) => new GameServer(dataFile, port);

    public void Stop()
    {
        running = false;
        thread.Join();
        socket.Close();
    }

    void Loop()
    {
        byte[] buffer = new byte[Kcp.Mtu];
        var clock = Stopwatch.StartNew();
        while (running)
        {
            long now = clock.ElapsedMilliseconds;
            while (socket.Poll(sessions.Count == 0 ? 50000 : 1000 * Kcp.Interval, SelectMode.SelectRead))
            {
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                int n;
                try { n = socket.ReceiveFrom(buffer, ref from); } catch (SocketException) { continue; }
                if (n < 4) continue;
                uint conv = BinaryPrimitives.ReadUInt32LittleEndian(buffer);
                string key = from + "/" + conv;
                if (!sessions.TryGetValue(key, out Session s))
                {
                    EndPoint to = from;
                    s = new Session { conv = conv, data = JsonSerializer.Deserialize<Data>(File.ReadAllText(dataFile), new JsonSerializerOptions { IncludeFields = true }) };
                    s.kcp = new Kcp(conv, (b, len) => { try { socket.SendTo(b, 0, len, SocketFlags.None, to); } catch (SocketException) { } });
                    sessions[key] = s;
                }
                s.kcp.Input(buffer, n);
                s.seen = now;
                if (socket.Available == 0) break;
            }
            foreach (var pair in sessions.ToList())
            {
                Session s = pair.Value;
                for (byte[] m = s.kcp.Recv(); m != null; m = s.kcp.Recv()) Unpack(s, m);
                s.kcp.Update((uint)clock.ElapsedMilliseconds);
                if (now - s.seen > 60000) sessions.Remove(pair.Key);
            }
        }
    }

    // Frames: int32 body length, int32 channel, body; the answer goes back on the request's channel.
    void Unpack(Session s, byte[] message)
    {
        byte[] st = s.stream.Concat(message).ToArray();
        int at = 0, len;
        for (; st.Length - at >= 8 && (len = BitConverter.ToInt32(st, at)) >= 0 && st.Length - at - 8 >= len; at += 8 + len)
        {
            int channel = BitConverter.ToInt32(st, at + 4);
            byte[] reply = Answer(s, channel, new Reader(st, at + 8, len));
            if (reply == null) continue;
            s.kcp.Send(BitConverter.GetBytes(reply.Length).Concat(BitConverter.GetBytes(channel)).Concat(reply).ToArray());
        }
        s.stream = st.Skip(at).ToArray();
    }

    byte[] Answer(Session s, int channel, Reader r)
    {
        string name = r.Str();
        Received?.Invoke(s.conv, channel, name);
        Player p = s.data.player;
        var w = new List<byte>();
        void Int(int v) => w.AddRange(BitConverter.GetBytes(v));
        void Str(string v) { byte[] b = Encoding.UTF8.GetBytes(v); Int(b.Length); w.AddRange(b); }
        bool Gate(bool pass) { Int(pass ? 1 : 0); return pass; }
        Str(name);
        switch (name)
        {
            case "StoryUN": // count, then per (author id, story id) asked: the author id and the story's rank (0: unranked)
                int count = r.Int();
                Int(count);
                for (int i = 0; i < count; i++)
                {
                    Str(r.Str());
                    Int(s.data.ranks.TryGetValue(r.Int().ToString(), out int rank) ? rank : 0);
                }
                break;
            case "StoryEnter": // request ok, player ok, coins enough; then the coins left after the entry fee
                if (Gate(true) && Gate(p != null) && Gate(p.coins >= s.data.enter)) Int(p.coins -= s.data.enter);
                break;
            case "StoryReward": // story id, author id, server id -> ok, not own work, not rewarded yet, coins enough; coins left, story id
            {
                string story = r.Str(), author = r.Str();
                if (Gate(int.TryParse(story, out _)) && Gate(author != p.id) && Gate(!p.rewarded.Contains(story)) && Gate(p.coins >= s.data.reward))
                {
                    p.rewarded.Add(story);
                    Int(p.coins -= s.data.reward);
                    Str(story);
                }
                break;
            }
            case "StoryCopy": // author id, story id, server id -> 0 bad request, 1 own work, 2 owned, 3 too few items, 4 copied: item id, items left, story id
            {
                string author = r.Str(), story = r.Str();
                int status = !int.TryParse(story, out _) ? 0 : author == p.id ? 1 : p.owned.Contains(story) ? 2 : p.items < s.data.copy ? 3 : 4;
                Int(status);
                if (status == 4)
                {
                    p.owned.Add(story);
                    Int(p.itemId);
                    Int(p.items -= s.data.copy);
                    Str(story);
                }
                break;
            }
            case "HaveStory":
            case "HRewardStory":
                List<string> list = name == "HaveStory" ? p.owned : p.rewarded;
                Int(list.Count);
                list.ForEach(Str);
                break;
            case "Reconnect": // player id, password, old connect id -> this connection's id, 1 when the player is known
                Int((int)s.conv);
                Int(r.Str() == p.id ? 1 : 0);
                break;
            case "Logout": // also the heartbeat: answered with its name
                break;
            case "TestNet": // echoed whole
                return r.All();
            default: // ReconnectSuccess and anything unknown: no answer
                return null;
        }
        return w.ToArray();
    }

    class Reader
    {
        readonly byte[] b;
        readonly int start, end;
        int at;
        public Reader(byte[] b, int start, int len) { this.b = b; this.start = at = start; end = start + len; }
        public int Int() { if (end - at < 4) return 0; at += 4; return BitConverter.ToInt32(b, at - 4); }
        public string Str()
        {
            int len = Int();
            if (len < 0 || end - at < len) return "";
            at += len;
            return Encoding.UTF8.GetString(b, at - len, len);
        }
        public byte[] All() => b.AsSpan(start, end - start).ToArray();
    }
}
