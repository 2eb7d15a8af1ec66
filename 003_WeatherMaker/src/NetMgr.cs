using MELNOTIX;
using XLua;

/// <summary>
/// 网络管理
/// </summary>
[Hotfix(HotfixFlag.Stateless)]
public class NetMgr
{
    /// <summary>
    /// 连接管理对象
    /// </summary>
    /// <value>The m server connect.</value>
    public static Connection _SrvConn = Singleton<Connection>.Instance;
    /// <summary>
    /// 刷新
    /// </summary>
    public static void Update()
    {
        // Passes the per-frame poll to the shared Connection: timeout check first, then message
        // dispatch.
        Singleton<Connection>.Instance.Update();
    }
    public static ProtocolBytes GetHeatBeatProtocol()
    {
        ProtocolBytes protocol = new ProtocolBytes();
        protocol.AddString("Logout");
        return protocol;
    }
}
