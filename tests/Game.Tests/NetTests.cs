/*
 * Runs the client's Connection, NetEvent and Root network calls against a GameServer on loopback
 * loaded with player.json. The constructor adds SystemHelp, NetEvent, ABLoad and AppMain and
 * points Root at the server. The server's Received event fills a list under a lock, which Got
 * copies out and ServerGot polls in real time, while Wait and Pump run engine frames so replies
 * are processed on the main loop. Proto and Ints build and read ProtocolBytes messages whose first
 * field is the message name. Every test uses the one NetMgr._SrvConn, so Dispose cleans it and
 * stops the server before the base reset.
 */
extern alias servers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using MELNOTIX;
using UnityEngine;
using Xunit;
using GameServer = servers::GameServer;

namespace Game.Tests
{
    /// <summary>
    /// The network layer against the game-server stand-in on loopback: AppMain opens the connection (as in the first
    /// scene) and pumps it each frame; the server reports each request it handled as (conv, channel, name).
    /// </summary>
    public class NetTests : GameTest
    {
        readonly GameServer server = GameServer.Start(Path.Combine(RepoRoot, "stubs/Servers/player.json"), 0);
        readonly List<(uint conv, int channel, string name)> got = new List<(uint, int, string)>();
        /// <summary>
        /// The static connection, shared by every test in this class.
        /// </summary>
        readonly Connection conn = NetMgr._SrvConn;

        public NetTests()
        {
            server.Received += (c, ch, n) => { lock (got) got.Add((c, ch, n)); };
            Make<SystemHelp>();
            Make<NetEvent>();
            Make<ABLoad>();
            Make<AppMain>();
            Root._Host = "127.0.0.1";
            Root._RoutePort = server.Port;
            Root._PlayerId = "";
            Root._CurrentChannelId = 0;
            // One frame lets the added components start before a test connects.
            Host.Frame();
        }

        public override void Dispose()
        {
            conn.Clean();
            server.Stop();
            base.Dispose();
        }

        (uint conv, int channel, string name)[] Got() { lock (got) return got.ToArray(); }
        bool ServerGot(string name, int count = 1)
        {
            // Polls real time, not engine frames: up to 500 checks 20 ms apart, about ten seconds,
            // for count requests of that name.
            for (int i = 0; i < 500; i++, Thread.Sleep(20)) if (Got().Count(g => g.name == name) >= count) return true;
            return false;
        }
        static bool Wait(Func<bool> done) => Host.RunUntil(done, 10);
        // Engine seconds at about a fifth of real speed, so replies have real time to come back.
        static void Pump(float seconds)
        {
            for (float end = Time.realtimeSinceStartup + seconds; Time.realtimeSinceStartup < end; Thread.Sleep(3)) Host.Frame();
        }
        static ProtocolBytes Proto(params object[] items)
        {
            var p = new ProtocolBytes();
            // Ints go in with AddInt and anything else must be a string; Proto("StoryEnter") is a
            // name-only message.
            foreach (object o in items) if (o is int i) p.AddInt(i); else p.AddString((string)o);
            return p;
        }
        static int[] Ints(ProtocolBytes p)
        {
            int at = 0;
            // Skips the leading name, then reads four-byte ints until fewer than four bytes
            // remain, which suits replies whose body is all ints.
            p.GetString(0, ref at);
            var ints = new List<int>();
            while (at + 4 <= p.bytes.Length) ints.Add(p.GetInt(at, ref at));
            return ints.ToArray();
        }
        /// <summary>
        /// m_heartbeat is private to Connection and is read by reflection.
        /// </summary>
        HeartBeatHandler Heart() => (HeartBeatHandler)typeof(Connection).GetField("m_heartbeat", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(conn);

        [Fact]
        public void Connection_sends_with_and_without_callbacks_listens_and_closes()
        {
            conn.ConnectServer(Root._Host, Root._RoutePort);
            var heard = new List<int>();
            var called = new List<int>();
            // Ints(p)[3] is the fourth int of the StoryEnter reply, the coin count the test
            // asserts.
            MsgDistribution.Delegate listener = p => heard.Add(Ints(p)[3]);
            conn.AddListener("StoryEnter", listener);
            // The first send has a callback and the listener, the second only the listener; after
            // RemoveListener the third reaches only its callback, registered by name.
            conn.Send(Proto("StoryEnter"), p => called.Add(Ints(p)[3]));
            conn.Send(Proto("StoryEnter"));
            Assert.True(Wait(() => heard.Count == 2));
            conn.RemoveListener("StoryEnter", listener);
            conn.Send(Proto("StoryEnter"), "StoryEnter", p => called.Add(Ints(p)[3]));
            Assert.True(Wait(() => called.Count == 2));
            Host.Run(0.2f);
            // Coins 1500 less 100 per entry; each callback ran once, the removed listener no more.
            Assert.Equal(new[] { 1400, 1300 }, heard);
            Assert.Equal(new[] { 1400, 1200 }, called);

            // Each close method is tried on a fresh connect; a Send after it must not reach the
            // server.
            foreach (Action close in new Action[] { conn.CloseConnect, conn.CloseConnectKcp, conn.CloseSocket })
            {
                conn.ConnectServer(Root._Host, Root._RoutePort);
                close();
                conn.Send(Proto("HaveStory"));
            }
            Thread.Sleep(300);
            Assert.DoesNotContain(Got(), g => g.name == "HaveStory");

            // Clean drops the link with its unanswered request; Init makes the connection usable again.
            conn.ConnectServer(Root._Host, Root._RoutePort);
            // This callback never runs: called ends with 1 from the reply after Init, not with -1.
            conn.Send(Proto("HaveStory"), p => called.Add(-1));
            conn.Clean();
            Thread.Sleep(300);
            conn.Init();
            conn.ConnectServer(Root._Host, Root._RoutePort);
            conn.Send(Proto("HaveStory"), p => called.Add(Ints(p)[0]));
            Assert.True(Wait(() => called.Count == 3));
            Assert.Equal(new[] { 1400, 1200, 1 }, called);
        }

        [Fact]
        public void Heartbeat_is_answered_and_times_out_when_the_server_goes_quiet()
        {
            conn.ConnectServer(Root._Host, Root._RoutePort);
            conn.HeartStart();
            Assert.Equal(Connection.Status.Connected, conn._Status);
            // Two intervals plus one second of frames lets at least three heartbeats out; each
            // reaches the server under the name Logout, and with replies coming back no timeout is
            // seen.
            Pump(HeartBeatHandler.Interval * 2 + 1);
            Assert.True(Got().Count(g => g.name == "Logout") >= 3);
            Assert.False(Heart().TimeOutHeat());

            server.Stop();
            // One interval of silence after the server stops is not yet a timeout.
            Host.Run(HeartBeatHandler.Interval);
            Assert.False(Heart().TimeOutHeat());
            // StartAgainTimer counts the silence from now on.
            conn.StartAgainTimer();
            // From the restart, 1.5 intervals stay under the limit while 2.5 exceed it, so the
            // timeout lies between the two.
            Host.Run(HeartBeatHandler.Interval * 1.5f);
            Assert.False(Heart().TimeOutHeat());
            Host.Run(HeartBeatHandler.Interval);
            Assert.True(Heart().TimeOutHeat());
        }

        [Fact]
        public void AgainConnect_reconnects_and_stores_the_connect_id_only_with_a_player_id()
        {
            conn.ConnectServer(Root._Host, Root._RoutePort);
            conn.HeartStart();
            // With Root._PlayerId empty, AgainConnect sends nothing and leaves the status None,
            // while Reconnect still returns true.
            conn.AgainConnect();
            Assert.True(conn.Reconnect());
            Thread.Sleep(300);
            Assert.Empty(Got());
            Assert.Equal(Connection.Status.None, conn._Status);

            Root._PlayerId = "10001";
            conn.AgainConnect();
            Assert.True(Wait(() => conn._Status == Connection.Status.Connected));
            Assert.True(ServerGot("ReconnectSuccess"));
            // The conv of the ReconnectSuccess request becomes Root._ServerConnectId and is stored
            // in PlayerPrefs under the player id.
            uint conv = Got().Single(g => g.name == "ReconnectSuccess").conv;
            Assert.Equal((int)conv, Root._ServerConnectId);
            Assert.Equal((int)conv, PlayerPrefs.GetInt("10001"));
            Assert.True(Root._IsReconnect);
        }

        [Fact]
        public void LogOut_sends_Logout_before_the_link_closes()
        {
            conn.ConnectServer(Root._Host, Root._RoutePort);
            // LogOut sends Logout and then closes, so a later HaveStory never reaches the server.
            conn.LogOut();
            Assert.True(ServerGot("Logout"));
            conn.Send(Proto("HaveStory"));
            Thread.Sleep(300);
            Assert.DoesNotContain(Got(), g => g.name == "HaveStory");
        }

        [Fact]
        public void NetEvent_sends_items_as_strings_with_callbacks_by_name()
        {
            conn.ConnectServer(Root._Host, Root._RoutePort);
            var replies = new List<ProtocolBytes>();
            conn.AddListener("StoryReward", replies.Add);
            // SendData sends the name and items without a callback, so the reply reaches the
            // StoryReward listener; SendDataM and SendProData register a callback for their reply.
            NetEvent._Instant.SendData("StoryReward", 4, "777", 0);
            NetEvent._Instant.SendDataM(replies.Add, "StoryCopy", "777", 1, 0);
            NetEvent._Instant.SendDataM(replies.Add, "StoryCopy", "777", 1, 0);
            NetEvent._Instant.SendProData(replies.Add, Proto("HaveStory"));
            conn.AddListener("StoryUN", replies.Add);
            NetEvent._Instant.SendDataP(Proto("StoryUN", 2, "777", 1, "778", 9));
            Assert.True(Wait(() => replies.Count == 5));

            int at = 0;
            // The StoryReward reply starts with the ints 1, 1, 1, 1 and 500.
            Assert.Equal(new[] { 1, 1, 1, 1, 500 }, Ints(replies[0]).Take(5));
            // Copies: item 2001, none left, story "1"; then already owned.
            Assert.Equal(new[] { 4, 2001, 0 }, Ints(replies[1]).Take(3));
            // 25 is the 4-byte length plus the 9 bytes of "StoryCopy", then three 4-byte ints,
            // which lands on the story string.
            Assert.Equal("1", replies[1].GetString(4 + 9 + 12));
            Assert.Equal(new[] { 2 }, Ints(replies[2]));
            // The HaveStory reply is an int 2 followed by the strings "3" and "1".
            replies[3].GetString(0, ref at);
            Assert.Equal(2, replies[3].GetInt(at, ref at));
            Assert.Equal(new[] { "3", "1" }, new[] { replies[3].GetString(at, ref at), replies[3].GetString(at, ref at) });
            at = 0;
            replies[4].GetString(0, ref at);
            Assert.Equal(2, replies[4].GetInt(at, ref at));
            // The StoryUN reply pairs each item id with an int: 777 with 12, 778 with 0.
            Assert.Equal(("777", 12, "778", 0), (replies[4].GetString(at, ref at), replies[4].GetInt(at, ref at), replies[4].GetString(at, ref at), replies[4].GetInt(at, ref at)));
        }

        [Fact]
        public void AppMain_hears_the_Logout_reply_and_Root_logs_out_and_quits()
        {
            conn.ConnectServer(Root._Host, Root._RoutePort);
            int heard = 0;
            conn.AddListener("Logout", p => heard++);
            // The heartbeat protocol draws a Logout reply; AppMain's own Logout listener is then
            // found through NetManager._MsgDist and MsgDistribution.m_listeners by reflection.
            NetEvent._Instant.SendDataP(NetMgr.GetHeatBeatProtocol());
            Assert.True(Wait(() => heard == 1));
            Assert.DoesNotContain(Logs, l => l.StartsWith("Exception"));
            var field = typeof(NetManager).GetField("_MsgDist");
            var dist = (MsgDistribution)field.GetValue(typeof(Connection).GetField("m_net", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(conn));
            var listeners = (Dictionary<string, MsgDistribution.Delegate>)typeof(MsgDistribution).GetField("m_listeners", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dist);
            Assert.Contains(listeners["Logout"].GetInvocationList(), d => d.Target is AppMain);

            // Each Root exit sends its own Logout on a new connection; with the heartbeat's one
            // that makes four Logouts on four distinct convs, and one of the exits asks the host
            // to quit.
            foreach (Action logout in new Action[] { Root.QuitNetConn, Root.ReturnLoginPanel, Root.QuitGame })
            {
                conn.ConnectServer(Root._Host, Root._RoutePort);
                logout();
            }
            Assert.True(ServerGot("Logout", 4));
            Assert.Equal(4, Got().Select(g => g.conv).Distinct().Count());
            Assert.True(Host.QuitRequested);

            // After the reset no frames run, so NetMgr.Update is called directly until
            // BackQuitGame, as the Logout listener, asks to quit.
            Host.Reset(Persistent);
            Make<SystemHelp>();
            conn.ConnectServer(Root._Host, Root._RoutePort);
            conn.AddListener("Logout", Root.BackQuitGame);
            NetEvent._Instant.SendDataP(NetMgr.GetHeatBeatProtocol());
            Assert.True(SpinWait.SpinUntil(() => { NetMgr.Update(); return Host.QuitRequested; }, 5000));
        }

        [Fact]
        public void SwichQuick_reconnects_on_the_gate_channel()
        {
            Make<SDKManager>();
            conn.ConnectServer(Root._Host, Root._RoutePort);
            conn.Send(Proto("HaveStory"));
            Assert.True(ServerGot("HaveStory"));
            // SwichQuick reconnects on Root._GateChannelId, so the second HaveStory arrives on
            // that channel under a new conv.
            SDKManager._Instance.SwichQuick();
            conn.Send(Proto("HaveStory"));
            Assert.True(ServerGot("HaveStory", 2));
            var g = Got();
            Assert.Equal(0, g[0].channel);
            Assert.Equal(Root._GateChannelId, g[1].channel);
            Assert.NotEqual(g[0].conv, g[1].conv);
        }

        [Fact]
        public void NetTest_sends_10001_TestNet_and_each_is_answered()
        {
            conn.ConnectServer(Root._Host, Root._RoutePort);
            SystemHelp._Instance.NetTest();
            Assert.True(ServerGot("TestNet", 10001));
            // Each answer reaches NetTestA, which logs it.
            Assert.True(Host.RunUntil(() => Logs.Count(l => l == "Log: 哈哈哈来了结束了") == 10001, 60));
        }

        [Fact]
        public void Messages_arrive_in_order_and_intact_over_a_lossy_link()
        {
            using var relay = new LossyRelay(server.Port);
            conn.ConnectServer(Root._Host, relay.Port);
            // 200 messages; those at 7, 57, 107 and 157 carry 3000 three-byte characters, far more
            // than one 2048-byte relay datagram, so they must cross as several datagrams.
            var sent = Enumerable.Range(0, 200).Select(i => (i % 50 == 7 ? new string('长', 3000) : "m") + i).ToList();
            var back = new List<string>();
            conn.AddListener("TestNet", p => { int at = 0; p.GetString(0, ref at); back.Add(p.GetString(at, ref at) + p.GetInt(at, ref at)); });
            foreach (string s in sent) conn.Send(Proto("TestNet", s, 0));
            Assert.True(Host.RunUntil(() => back.Count == sent.Count, 60));
            // The server echoes the string and the int 0, so each reply is its text with "0"
            // appended, in send order.
            Assert.Equal(sent.Select(s => s + "0"), back);
            Assert.True(relay.Dropped > 10);
        }

        /// <summary>Forwards datagrams between the game and the server on loopback, losing one in five at random.</summary>
        sealed class LossyRelay : IDisposable
        {
            /// <summary>
            /// front listens for the game on a free loopback port; back is connected to the server.
            /// </summary>
            readonly Socket front = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            readonly Socket back = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            readonly Thread thread;
            volatile bool running = true;
            public readonly int Port;
            public int Dropped;

            public LossyRelay(int serverPort)
            {
                front.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                Port = ((IPEndPoint)front.LocalEndPoint).Port;
                back.Connect(IPAddress.Loopback, serverPort);
                // The fixed seed makes the sequence of drop draws repeat from run to run.
                var random = new System.Random(7);
                thread = new Thread(() =>
                {
                    byte[] buffer = new byte[2048];
                    // ReceiveFrom fills game with the client's address, where server replies are
                    // then sent.
                    EndPoint game = new IPEndPoint(IPAddress.Any, 0);
                    while (running)
                    {
                        var ready = new List<Socket> { front, back };
                        // Select waits up to 10 000 microseconds, 10 ms, and leaves only readable
                        // sockets in the list, so the loop notices running turning false soon
                        // after Dispose.
                        Socket.Select(ready, null, null, 10000);
                        foreach (Socket s in ready)
                        {
                            try
                            {
                                int n = s == front ? front.ReceiveFrom(buffer, ref game) : back.Receive(buffer);
                                // One datagram in five, in either direction, is counted and not
                                // forwarded.
                                if (random.Next(5) == 0) Dropped++;
                                else if (s == front) back.Send(buffer, n, SocketFlags.None);
                                else front.SendTo(buffer, n, SocketFlags.None, game);
                            }
                            catch (SocketException) { }
                        }
                    }
                });
                thread.Start();
            }

            public void Dispose()
            {
                // Stopping the loop and joining before closing keeps the thread off closed
                // sockets.
                running = false;
                thread.Join();
                front.Close();
                back.Close();
            }
        }
    }
}
