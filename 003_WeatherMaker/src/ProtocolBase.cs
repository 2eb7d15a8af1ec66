/// <summary>
/// 协议基类
/// </summary>
public class ProtocolBase
{
    //解码器
    public virtual ProtocolBase Decode(byte[] readbuff, int start, int length) { return new ProtocolBase(); }
    //编码器
    public virtual byte[] Encode() { return new byte[0]; }
    //协议名
    public virtual string GetName() { return ""; }
    //打印信息用的
    public virtual string GetDesc() { return ""; }
}
