using System;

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
    /// Owns the connection and the message distribution. (Transport: issue 7.)
    /// </summary>
    public class NetManager
    {
        public MsgDistribution _MsgDist = new MsgDistribution();
        private Type m_connectionType;
        private PACK_HEAD_TYPE m_headType;

        public void Init(Type connectionType, PACK_HEAD_TYPE headType)
        {
            m_connectionType = connectionType;
            m_headType = headType;
        }

        public void Connect(string ip, int port) { throw new NotImplementedException(); }
        public void Invoke(ProtocolBytes protocol) { throw new NotImplementedException(); }
        public void Tick() { }
        public void Close() { throw new NotImplementedException(); }
        public void ConnectClose() { throw new NotImplementedException(); }
        public void CloseSocket() { throw new NotImplementedException(); }
        public void InitAgainTimer() { throw new NotImplementedException(); }
        public void Clean() { }
    }

    /// <summary>
    /// A connection to the game server over KCP. (Issue 7.)
    /// </summary>
    public class KCPConnection
    {
    }

    /// <summary>
    /// Sends the heartbeat while started and reports a timeout. (Issue 7.)
    /// </summary>
    public class HeartBeatHandler
    {
        public MELNOTIXEvent onTimeout = new MELNOTIXEvent();
        private NetManager m_net;

        public void Init(NetManager net) { m_net = net; }
        public void Start() { throw new NotImplementedException(); }
        public void Stop() { throw new NotImplementedException(); }
        public void Clean() { }
        public bool TimeOutHeat() { return false; }
    }
}
