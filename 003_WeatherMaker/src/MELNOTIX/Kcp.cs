using System;
using System.Buffers.Binary;
using System.Collections.Generic;

namespace MELNOTIX
{
    // KCP: reliable, ordered messages (ARQ) over an unreliable datagram link such as UDP.
    // Not thread-safe: call every member from one thread, or under one lock.
    //   Kcp(uint conv, Action<byte[], int> output)
    //       conv must be the same on both ends. output(buffer, length) puts one datagram of at most Mtu bytes
    //       on the wire; the buffer is reused afterwards, so send or copy it before returning.
    //   int Send(byte[] data)           queues one message; 0 ok, -1 when null or longer than MaxMessage.
    //   int Input(byte[] data, int len) feeds one received datagram; 0 ok, < 0 bad input (the rest is dropped).
    //   void Update(uint currentMs)     call every few ms with a millisecond clock; pushes, resends, acks and
    //                                   window probes go out from here, at most once per Interval.
    //   byte[] Recv()                   the next whole message in send order, or null.
    //   int WaitSnd                     segments sent or queued but not yet acknowledged.
    // Wire: segments of a 24-byte little-endian header, conv u32, cmd u8 (81 push, 82 ack, 83 window ask,
    // 84 window tell), frg u8 (fragments still to follow), wnd u16 (free receive slots), ts u32, sn u32,
    // una u32 (all below it received), len u32, then len bytes. A datagram holds one or more segments, so
    // its first 4 bytes are the conv.
    /// <summary>
    /// KCP 可靠有序传输
    /// </summary>
    public class Kcp
    {
        public const int Mtu = 1400;
        public const int Interval = 10;
        const int Overhead = 24, Mss = Mtu - Overhead, WndSize = 128;
        public const int MaxMessage = WndSize * Mss;
        const byte CmdPush = 81, CmdAck = 82, CmdWask = 83, CmdWins = 84;
        const int RtoMin = 30, RtoDefault = 200, RtoMax = 60000, FastResend = 2, ProbeWait = 500;

        class Segment
        {
            public uint sn, ts, resendTs;
            public byte frg;
            public int rto, xmit, fastack;
            public byte[] data;
        }

        readonly uint conv;
        readonly Action<byte[], int> output;
        readonly byte[] buffer = new byte[Mtu];
        int bufferLen;

        readonly Queue<Segment> sndQueue = new Queue<Segment>();
        readonly List<Segment> sndBuf = new List<Segment>();
        readonly List<Segment> rcvBuf = new List<Segment>();
        readonly List<Segment> rcvQueue = new List<Segment>();
        readonly List<(uint sn, uint ts)> ackList = new List<(uint sn, uint ts)>();

        uint sndUna, sndNxt, rcvNxt, current, nextFlush, probeTs;
        int rmtWnd = WndSize, srtt, rttVar, rto = RtoDefault;
        bool updated, askWnd, tellWnd;

        public Kcp(uint conv, Action<byte[], int> output)
        {
            this.conv = conv;
            this.output = output;
        }

        /// <summary>
        /// 未确认的段数
        /// </summary>
        public int WaitSnd { get { return sndBuf.Count + sndQueue.Count; } }

        /// <summary>
        /// 发送一条消息 (分片)
        /// </summary>
        public int Send(byte[] data)
        {
            if (data == null || data.Length > MaxMessage)
            {
                return -1;
            }
            int count = Math.Max(1, (data.Length + Mss - 1) / Mss);
            for (int i = 0; i < count; i++)
            {
                int size = Math.Min(Mss, data.Length - i * Mss);
                byte[] part = new byte[size];
                Buffer.BlockCopy(data, i * Mss, part, 0, size);
                sndQueue.Enqueue(new Segment { frg = (byte)(count - 1 - i), data = part });
            }
            return 0;
        }

        /// <summary>
        /// 取出下一条完整消息, 没有时为 null
        /// </summary>
        public byte[] Recv()
        {
            if (rcvQueue.Count == 0 || rcvQueue.Count < rcvQueue[0].frg + 1)
            {
                return null;
            }
            int count = rcvQueue[0].frg + 1, size = 0;
            for (int i = 0; i < count; i++)
            {
                size += rcvQueue[i].data.Length;
            }
            byte[] message = new byte[size];
            int offset = 0;
            for (int i = 0; i < count; i++)
            {
                Buffer.BlockCopy(rcvQueue[i].data, 0, message, offset, rcvQueue[i].data.Length);
                offset += rcvQueue[i].data.Length;
            }
            // A full queue told the peer its window was shut; tell it the window is open again.
            if (rcvQueue.Count >= WndSize)
            {
                tellWnd = true;
            }
            rcvQueue.RemoveRange(0, count);
            MoveToQueue();
            return message;
        }

        /// <summary>
        /// 输入收到的数据报
        /// </summary>
        public int Input(byte[] data, int len)
        {
            if (data == null || len < Overhead || len > data.Length)
            {
                return -1;
            }
            bool acked = false;
            uint maxAck = 0;
            int offset = 0;
            while (offset < len)
            {
                if (len - offset < Overhead || BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(offset)) != conv)
                {
                    return -1;
                }
                byte cmd = data[offset + 4], frg = data[offset + 5];
                ushort wnd = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(offset + 6));
                uint ts = BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(offset + 8));
                uint sn = BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(offset + 12));
                uint una = BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(offset + 16));
                uint size = BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(offset + 20));
                offset += Overhead;
                if (size > len - offset || cmd < CmdPush || cmd > CmdWins || frg >= WndSize)
                {
                    return -2;
                }
                rmtWnd = wnd;
                AckUna(una);
                if (cmd == CmdAck)
                {
                    int rtt = (int)(current - ts);
                    if (rtt >= 0)
                    {
                        UpdateRtt(rtt);
                    }
                    AckOne(sn);
                    if (!acked || (int)(sn - maxAck) > 0)
                    {
                        maxAck = sn;
                    }
                    acked = true;
                }
                else if (cmd == CmdPush && (int)(sn - (rcvNxt + WndSize)) < 0)
                {
                    // Acked even when old: the first ack may have been lost.
                    ackList.Add((sn, ts));
                    if ((int)(sn - rcvNxt) >= 0)
                    {
                        byte[] part = new byte[size];
                        Buffer.BlockCopy(data, offset, part, 0, (int)size);
                        InsertRcv(new Segment { sn = sn, frg = frg, data = part });
                    }
                }
                else if (cmd == CmdWask)
                {
                    tellWnd = true;
                }
                offset += (int)size;
            }
            if (acked)
            {
                // Segments older than the newest ack were skipped over by the peer's acks.
                foreach (Segment seg in sndBuf)
                {
                    if ((int)(seg.sn - maxAck) < 0)
                    {
                        seg.fastack++;
                    }
                }
            }
            MoveToQueue();
            return 0;
        }

        /// <summary>
        /// 时钟驱动: 发送数据, 重传, 确认和窗口探测
        /// </summary>
        public void Update(uint currentMs)
        {
            current = currentMs;
            if (updated && (int)(current - nextFlush) < 0)
            {
                return;
            }
            updated = true;
            nextFlush = current + Interval;
            Flush();
        }

        void Flush()
        {
            ushort wnd = (ushort)Math.Max(0, WndSize - rcvQueue.Count);
            foreach ((uint sn, uint ts) in ackList)
            {
                Write(CmdAck, 0, wnd, ts, sn, null);
            }
            ackList.Clear();

            // The peer's window is shut: ask it from time to time, in case its reopening was lost.
            if (rmtWnd == 0)
            {
                if (probeTs == 0)
                {
                    probeTs = current + ProbeWait;
                }
                else if ((int)(current - probeTs) >= 0)
                {
                    askWnd = true;
                    probeTs = current + ProbeWait;
                }
            }
            else
            {
                probeTs = 0;
            }
            if (askWnd)
            {
                Write(CmdWask, 0, wnd, current, 0, null);
            }
            if (tellWnd)
            {
                Write(CmdWins, 0, wnd, current, 0, null);
            }
            askWnd = tellWnd = false;

            uint limit = sndUna + (uint)Math.Min(WndSize, rmtWnd);
            while (sndQueue.Count > 0 && (int)(sndNxt - limit) < 0)
            {
                Segment seg = sndQueue.Dequeue();
                seg.sn = sndNxt++;
                sndBuf.Add(seg);
            }

            foreach (Segment seg in sndBuf)
            {
                if (seg.xmit == 0)
                {
                    seg.rto = rto;
                }
                else if ((int)(current - seg.resendTs) >= 0)
                {
                    seg.rto = Math.Min(seg.rto * 2, RtoMax);
                }
                else if (seg.fastack < FastResend)
                {
                    continue;
                }
                seg.xmit++;
                seg.fastack = 0;
                seg.ts = current;
                seg.resendTs = current + (uint)seg.rto;
                Write(CmdPush, seg.frg, wnd, seg.ts, seg.sn, seg.data);
            }
            if (bufferLen > 0)
            {
                output(buffer, bufferLen);
                bufferLen = 0;
            }
        }

        /// <summary>
        /// 写入一个段, 缓冲满一个 MTU 就输出
        /// </summary>
        void Write(byte cmd, byte frg, ushort wnd, uint ts, uint sn, byte[] data)
        {
            int size = data == null ? 0 : data.Length;
            if (bufferLen + Overhead + size > Mtu)
            {
                output(buffer, bufferLen);
                bufferLen = 0;
            }
            Span<byte> head = buffer.AsSpan(bufferLen, Overhead);
            BinaryPrimitives.WriteUInt32LittleEndian(head, conv);
            head[4] = cmd;
            head[5] = frg;
            BinaryPrimitives.WriteUInt16LittleEndian(head.Slice(6), wnd);
            BinaryPrimitives.WriteUInt32LittleEndian(head.Slice(8), ts);
            BinaryPrimitives.WriteUInt32LittleEndian(head.Slice(12), sn);
            BinaryPrimitives.WriteUInt32LittleEndian(head.Slice(16), rcvNxt);
            BinaryPrimitives.WriteUInt32LittleEndian(head.Slice(20), (uint)size);
            bufferLen += Overhead;
            if (size > 0)
            {
                Buffer.BlockCopy(data, 0, buffer, bufferLen, size);
                bufferLen += size;
            }
        }

        /// <summary>
        /// RTT 估算 (平滑值和偏差), 得出重传超时
        /// </summary>
        void UpdateRtt(int rtt)
        {
            if (srtt == 0)
            {
                srtt = Math.Max(1, rtt);
                rttVar = rtt / 2;
            }
            else
            {
                rttVar = (3 * rttVar + Math.Abs(rtt - srtt)) / 4;
                srtt = Math.Max(1, (7 * srtt + rtt) / 8);
            }
            rto = Math.Clamp(srtt + Math.Max(Interval, 4 * rttVar), RtoMin, RtoMax);
        }

        void AckUna(uint una)
        {
            sndBuf.RemoveAll(seg => (int)(seg.sn - una) < 0);
            sndUna = sndBuf.Count > 0 ? sndBuf[0].sn : sndNxt;
        }

        void AckOne(uint sn)
        {
            int i = sndBuf.FindIndex(seg => seg.sn == sn);
            if (i >= 0)
            {
                sndBuf.RemoveAt(i);
                sndUna = sndBuf.Count > 0 ? sndBuf[0].sn : sndNxt;
            }
        }

        /// <summary>
        /// 乱序段按序号插入接收缓冲, 重复的丢弃
        /// </summary>
        void InsertRcv(Segment seg)
        {
            int i = rcvBuf.Count;
            while (i > 0 && (int)(rcvBuf[i - 1].sn - seg.sn) > 0)
            {
                i--;
            }
            if (i > 0 && rcvBuf[i - 1].sn == seg.sn)
            {
                return;
            }
            rcvBuf.Insert(i, seg);
        }

        void MoveToQueue()
        {
            while (rcvBuf.Count > 0 && rcvBuf[0].sn == rcvNxt && rcvQueue.Count < WndSize)
            {
                rcvQueue.Add(rcvBuf[0]);
                rcvBuf.RemoveAt(0);
                rcvNxt++;
            }
        }
    }
}
