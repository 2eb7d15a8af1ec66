/*
 * Moves game messages over KCP between the main thread and a socket thread. NetManager.Invoke
 * frames each message as an int32 body length, an int32 channel and the body, then hands it to a
 * KCPConnection. That connection's background thread polls the UDP socket, drives Kcp and passes
 * each whole KCP message to onReceive. NetManager points onReceive at Unpack, which splits the
 * bytes into ProtocolBytes for MsgDistribution and bumps a counter. On the main thread, Tick reads
 * that counter to stamp LastReceive and fires onTick, where HeartBeatHandler sends heartbeats and
 * raises onTimeout. Init must come before Connect.
 */
using System;
using System.Buffers.Binary;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace MELNOTIX
{
    /// <summary>
    /// How a message is framed on the wire.
    /// </summary>
    public enum PACK_HEAD_TYPE
    {
        /// <summary>
        /// int32 body length, int32 request channel, then the body.
        /// </summary>
        LENGTH_AND_REQUEST,
    }

    /// <summary>
    /// Owns the connection and the message distribution: frames what is sent, unframes what arrives
    /// (on the socket thread) and queues it for MsgDistribution.Update.
    /// </summary>
    public class NetManager
    {
        /// <summary>
        /// Filled by Unpack on the socket thread; its own Update has to be called on the main
        /// thread to dispatch.
        /// </summary>
        public MsgDistribution _MsgDist = new MsgDistribution();
        /// <summary>
        /// 每帧 (主线程) 调用, 心跳挂在这里
        /// </summary>
        public MELNOTIXEvent onTick = new MELNOTIXEvent();
        /// <summary>
        /// 最后一次收到消息的时间 (Time.realtimeSinceStartup)
        /// </summary>
        public float LastReceive { get; private set; }
        /// <summary>
        /// Connect creates an instance of this type and casts it to KCPConnection, so it must be
        /// KCPConnection or a subclass with a parameterless constructor.
        /// </summary>
        private Type m_connectionType;
        private PACK_HEAD_TYPE m_headType;
        private KCPConnection m_conn;
        private string m_address;
        /// <summary>
        /// m_received is bumped on the socket thread once per message, and m_seen is the main
        /// thread's last copy. Only inequality is checked, so the int wrapping around still counts
        /// as a change.
        /// </summary>
        private int m_received, m_seen;

        public void Init(Type connectionType, PACK_HEAD_TYPE headType)
        {
            m_connectionType = connectionType;
            m_headType = headType;
        }

        /// <summary>
        /// 连接 (已有的连接先关闭)
        /// </summary>
        public void Connect(string ip, int port)
        {
            ConnectClose();
            m_address = ip + ":" + port;
            SystemHelp._Instance.DebugIPAndLength("连接 {0}", m_address);
            m_conn = (KCPConnection)Activator.CreateInstance(m_connectionType);
            // The lambda captures the unfinished tail of the stream between callbacks. It runs
            // only on this connection's thread, and each Connect starts it empty, so bytes from an
            // old connection never mix in.
            byte[] stream = new byte[0];
            m_conn.onReceive = data => stream = Unpack(stream, data);
            m_conn.Connect(ip, port);
            SystemHelp._Instance.DebugKCP("KCP conv {0} {1}", m_conn.Conv, m_address);
            // Makes the heartbeat timeout count from this connect, not from the last message of an
            // earlier connection.
            InitAgainTimer();
        }

        /// <summary>
        /// 发送: 长度, 通道, 内容
        /// </summary>
        public void Invoke(ProtocolBytes protocol)
        {
            // A null encoding still sends an 8-byte header with length 0. Example: a 10-byte body
            // gives an 18-byte pack, with 10 in bytes 0-3 and the channel in bytes 4-7.
            byte[] body = protocol.Encode() ?? new byte[0];
            byte[] pack = new byte[8 + body.Length];
            BinaryPrimitives.WriteInt32LittleEndian(pack, body.Length);
            BinaryPrimitives.WriteInt32LittleEndian(pack.AsSpan(4), Root._CurrentChannelId);
            body.CopyTo(pack, 8);
            SystemHelp._Instance.DebugIPAndLength("{0} 发送 {1} 长度 {2}", m_address, protocol.GetName(), pack.Length);
            // Without a connection the pack is dropped, not kept for later.
            if (m_conn == null)
            {
                SystemHelp._Instance.DebugNetMessage("未连接, 丢弃 {0}", protocol.GetName());
                return;
            }
            // Only queued into Kcp under the connection's lock; it goes on the wire at that
            // thread's next Kcp.Update.
            m_conn.Send(pack);
        }

        /// <summary>
        /// 主线程每帧: 记下收到消息的时间, 驱动心跳
        /// </summary>
        public void Tick()
        {
            // Volatile read so the main thread sees increments made on the socket thread.
            int received = Volatile.Read(ref m_received);
            if (received != m_seen)
            {
                m_seen = received;
                // Stamped at the first frame after an arrival, not at arrival, because
                // Time.realtimeSinceStartup is read here on the main thread.
                LastReceive = Time.realtimeSinceStartup;
            }
            // Runs after LastReceive is updated, so the heartbeat check sees this frame's
            // arrivals.
            onTick.Invoke();
        }

        /// <summary>
        /// 关闭: 未发出的消息 (如 Logout) 先发完
        /// </summary>
        public void Close()
        {
            if (m_conn != null)
            {
                SystemHelp._Instance.DebugKCP("KCP 关闭 {0}", m_conn.Conv);
                // The connection thread keeps going for up to about a second to deliver what is
                // queued. m_conn is cleared now, so later Invoke calls drop their messages.
                m_conn.Close(true);
                m_conn = null;
            }
        }

        /// <summary>
        /// 立即断开
        /// </summary>
        public void ConnectClose()
        {
            if (m_conn != null)
            {
                SystemHelp._Instance.DebugKCP("KCP 断开 {0}", m_conn.Conv);
                // The loop stops at its next check and anything unacknowledged is lost.
                m_conn.Close(false);
                m_conn = null;
            }
        }

        public void CloseSocket()
        {
            ConnectClose();
        }

        /// <summary>
        /// 重新计时: 心跳超时从现在算起
        /// </summary>
        public void InitAgainTimer()
        {
            LastReceive = Time.realtimeSinceStartup;
        }

        public void Clean()
        {
            ConnectClose();
        }

        /// <summary>
        /// 套接字线程: 拆出完整的包交给分发队列, 返回剩下的半包
        /// </summary>
        private byte[] Unpack(byte[] rest, byte[] data)
        {
            // Example: with rest empty and 20 bytes arriving whose header says 10, one 18-byte
            // frame is taken, start becomes 18, and the last 2 bytes go back as rest.
            byte[] stream = new byte[rest.Length + data.Length];
            rest.CopyTo(stream, 0);
            data.CopyTo(stream, rest.Length);
            int start = 0;
            while (stream.Length - start >= 8)
            {
                int length = BinaryPrimitives.ReadInt32LittleEndian(stream.AsSpan(start));
                // A body that has not fully arrived waits; everything from start is kept for the
                // next call.
                if (length < 0 || stream.Length - start - 8 < length)
                {
                    break;
                }
                ProtocolBytes protocol = new ProtocolBytes();
                protocol.bytes = stream.AsSpan(start + 8, length).ToArray();
                start += 8 + length;
                _MsgDist.AddMsg(protocol);
                // Counted after the message is queued, so when Tick sees the change the message is
                // already waiting for MsgDistribution.Update.
                Interlocked.Increment(ref m_received);
            }
            return stream.AsSpan(start).ToArray();
        }
    }

    /// <summary>
    /// A connection to the game server: KCP over UDP, driven by its own thread (receive, Kcp.Update
    /// every Kcp.Interval ms, whole messages handed to onReceive).
    /// </summary>
    public class KCPConnection
    {
        /// <summary>
        /// 收到一条完整的 KCP 消息 (套接字线程)
        /// </summary>
        public Action<byte[]> onReceive;
        public uint Conv { get; private set; }
        private Socket m_socket;
        private Kcp m_kcp;
        /// <summary>
        /// Kcp is not thread-safe. Send on the main thread and Loop on the socket thread both take
        /// this lock around it.
        /// </summary>
        private readonly object m_lock = new object();
        /// <summary>
        /// Volatile so the loop sees flags that Close sets from another thread.
        /// </summary>
        private volatile bool m_running, m_closing;

        public void Connect(string ip, int port)
        {
            // Random.Next(1, int.MaxValue) gives a value from 1 to int.MaxValue - 1, so conv is
            // never 0. It is new for each Connect.
            Conv = (uint)System.Random.Shared.Next(1, int.MaxValue);
            m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // Connecting a UDP socket only fixes the default peer; Send goes there and Receive
            // accepts datagrams from it.
            m_socket.Connect(IPAddress.Parse(ip), port);
            m_kcp = new Kcp(Conv, Output);
            m_running = true;
            // A background thread, so it does not keep the process alive.
            new Thread(Loop) { IsBackground = true, Name = "KCP " + Conv }.Start();
        }

        public void Send(byte[] data)
        {
            lock (m_lock)
            {
                m_kcp.Send(data);
            }
        }

        /// <summary>
        /// flush: 等未确认的段发完 (至多 1 秒) 再关
        /// </summary>
        public void Close(bool flush)
        {
            if (flush)
            {
                // Loop then allows up to 1000 ms for Kcp to get every segment acknowledged.
                m_closing = true;
            }
            else
            {
                m_running = false;
            }
        }

        private void Output(byte[] buffer, int length)
        {
            try
            {
                // Synchronous, so Kcp may reuse its buffer once this returns.
                m_socket.Send(buffer, 0, length, SocketFlags.None);
            }
            catch (SocketException)
            {
                // Nobody listens there (yet): KCP sends it again.
            }
        }

        private void Loop()
        {
            byte[] buffer = new byte[Kcp.Mtu];
            Stopwatch clock = Stopwatch.StartNew();
            long closeBy = long.MaxValue;
            while (m_running)
            {
                try
                {
                    // Poll takes microseconds, so this waits at most Kcp.Interval ms and the loop
                    // still reaches Update about that often.
                    if (m_socket.Poll(Kcp.Interval * 1000, SelectMode.SelectRead))
                    {
                        // Drains every waiting datagram before the Update, locking per datagram so
                        // a Send can slip in between.
                        do
                        {
                            int length = m_socket.Receive(buffer);
                            lock (m_lock)
                            {
                                m_kcp.Input(buffer, length);
                            }
                        }
                        while (m_socket.Available > 0);
                    }
                }
                catch (SocketException)
                {
                    // ICMP port unreachable arrives as an error on a connected UDP socket.
                }
                lock (m_lock)
                {
                    // The uint cast wraps after about 49 days; Kcp compares times by signed
                    // difference, so the wrap is harmless.
                    m_kcp.Update((uint)clock.ElapsedMilliseconds);
                    for (byte[] message = m_kcp.Recv(); message != null; message = m_kcp.Recv())
                    {
                        // Called with m_lock held, so Unpack runs under it and a main-thread Send
                        // waits meanwhile.
                        onReceive(message);
                    }
                    if (m_closing && closeBy == long.MaxValue)
                    {
                        // Set once, on the first pass after Close(true).
                        closeBy = clock.ElapsedMilliseconds + 1000;
                    }
                    // Example: Close(true) seen at 5000 ms gives closeBy 6000. If acks never come,
                    // the loop ends on the first pass after 6000.
                    if (m_closing && (m_kcp.WaitSnd == 0 || clock.ElapsedMilliseconds > closeBy))
                    {
                        m_running = false;
                    }
                }
            }
            m_socket.Close();
        }
    }

    /// <summary>
    /// Sends the heartbeat (NetMgr.GetHeatBeatProtocol) every Interval seconds while started; times
    /// out once nothing came back for Root._HeatBeatOutTimeNum intervals.
    /// </summary>
    public class HeartBeatHandler
    {
        public const float Interval = 5f;
        public MELNOTIXEvent onTimeout = new MELNOTIXEvent();
        private NetManager m_net;
        private bool m_started, m_timeout;
        private float m_lastSend;

        public void Init(NetManager net)
        {
            m_net = net;
            m_net.onTick.AddListener(Tick);
        }

        public void Start()
        {
            m_started = true;
            m_timeout = false;
            // float.MinValue makes the first Tick after Start send at once.
            m_lastSend = float.MinValue;
            // Timeout counts from Start, not from the last message before it.
            m_net.InitAgainTimer();
        }

        public void Stop()
        {
            m_started = m_timeout = false;
        }

        public void Clean()
        {
            Stop();
            if (m_net != null)
            {
                m_net.onTick.RemoveListener(Tick);
            }
        }

        /// <summary>
        /// 超时: 已开始且 Root._HeatBeatOutTimeNum 个间隔内没收到任何消息
        /// </summary>
        public bool TimeOutHeat()
        {
            return m_timeout;
        }

        private void Tick()
        {
            if (!m_started)
            {
                return;
            }
            float now = Time.realtimeSinceStartup;
            // Example: last send at 7.0 s and now 12.0 s, so the 5 s interval has passed and a
            // heartbeat goes out.
            if (now - m_lastSend >= Interval)
            {
                m_lastSend = now;
                if (SystemHelp._Instance._DebugHeart)
                {
                    Debug.Log("发送心跳");
                }
                m_net.Invoke(NetMgr.GetHeatBeatProtocol());
            }
            // Example: with Root._HeatBeatOutTimeNum at 3, the timeout hits after more than 15 s
            // without any message.
            bool timeout = now - m_net.LastReceive > Interval * Root._HeatBeatOutTimeNum;
            // Fires only on the change into timeout. m_timeout then follows each tick, so a
            // message clears it and a later silence fires again.
            if (timeout && !m_timeout)
            {
                m_timeout = true;
                if (SystemHelp._Instance._DebugHeart)
                {
                    Debug.LogWarning("心跳超时");
                }
                onTimeout.Invoke();
            }
            m_timeout = timeout;
        }
    }
}
