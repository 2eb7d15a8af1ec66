/*
 * Text protocol: Decode reads UTF-8 from the buffer slice and Encode returns its UTF-8 bytes. The
 * name is the text before the first comma, so "Login,a,b" gives "Login".
 */
using System.Text;

//测试用的字符串形式的协议
public class ProtocolStr : ProtocolBase
{
    public string str;
    //解码器
    public override ProtocolBase Decode(byte[] readbuff, int start, int length)
    {
        return new ProtocolStr
        {
            str = Encoding.UTF8.GetString(readbuff, start, length)
        };
    }
    //编码器
    public override byte[] Encode()
    {
        return Encoding.UTF8.GetBytes(str);
    }
    //协议名
    public override string GetName()
    {
        if (str.Length == 0) return "";
        return str.Split(',')[0];
    }
    //打印信息用的
    public override string GetDesc() { return str; }
}
