using System;
using System.Text;
using UnityEngine;
using LitJson;
using XLua;
using System.Linq;

/// <summary>
/// 协议 数据序列化和反序列化
/// </summary>
public class ProtocolBytes
{
    /// <summary>
    /// 存储字节流
    /// </summary>
    public byte[] bytes = null;

    /// <summary>
    /// 字节流解码
    /// </summary>
    /// <param name="readbuff"></param>
    /// <param name="start"></param>
    /// <param name="length"></param>
    /// <returns></returns>
    public ProtocolBytes Decode(byte[] readbuff, int start, int length)
    {
        // Copies length bytes from start. If the buffer ends before start + length, only the
        // bytes from start to its end are copied. Example: a 10-byte buffer with start 4 and
        // length 10 gives a 6-byte copy.
        ProtocolBytes protocol = new ProtocolBytes();

        Array.Resize(ref protocol.bytes, length);

        if (readbuff.Length >= start + length)
        {
            Array.Copy(readbuff, start, protocol.bytes, 0, length);
        }
        else
        {
            length = readbuff.Length - start;
            Array.Resize(ref protocol.bytes, length);
            Array.Copy(readbuff, start, protocol.bytes, 0, length);
        }
        return protocol;
    }
    /// <summary>
    /// 字节流编码
    /// </summary>
    /// <returns></returns>
    public byte[] Encode()
    {
        // Returns the internal array itself. Each later Add builds a new array, so an array
        // already returned is not changed by it.
        return bytes;
    }

    /// <summary>
    /// 获取传递的串名
    /// </summary>
    /// <returns></returns>
    public string GetName()
    {
        // The name is the first string at offset 0. It is "" when the buffer is empty or too
        // short.
        return GetString(0);
    }

    /// <summary>
    /// 获取数组信息
    /// </summary>
    /// <returns></returns>
    public string GetDesc()
    {
        string s = "";
        if (bytes == null) return s;

        for (int i = 0; i < bytes.Length; i++)
        {
            int b = (int)bytes[i];
            s += b.ToString() + " ";
        }
        return s;
    }

    /// <summary>
    /// 添加string类型
    /// </summary>
    /// <param name="str"></param>
    public void AddString(string str)
    {
        // Wire form: a 4-byte length from BitConverter (host byte order), then the UTF-8 bytes.
        // The length counts bytes, not characters: "ab" becomes 02 00 00 00 61 62. Each Add copies
        // the whole buffer.
        byte[] lenBytes = BitConverter.GetBytes(Encoding.UTF8.GetBytes(str).Length);
        byte[] nameBytes = Encoding.UTF8.GetBytes(str);
        if (bytes == null)
            bytes = lenBytes.Concat(nameBytes).ToArray();
        else
            bytes = bytes.Concat(lenBytes).Concat(nameBytes).ToArray();
    }

    /// <summary>
    /// 解析string类型
    /// </summary>
    /// <param name="start"></param>
    /// <param name="end"></param>
    /// <returns></returns>
    public string GetString(int start, ref int end)
    {
        if (bytes == null)
        {
            return "";
        }
        // On a short header or short payload the result is "" and end is left unchanged, so the
        // caller cannot tell this apart from an empty string.
        if (bytes.Length < start + 4)
        {
            return "";
        }
        int strLen = BitConverter.ToInt32(bytes, start);
        if (bytes.Length < start + 4 + strLen)
        {
            return "";
        }
        string name = Encoding.UTF8.GetString(bytes, start + 4, strLen);
        end = start + 4 + strLen;
        return name;
    }
    /// <summary>
    /// 解析string类型 简化版
    /// </summary>
    /// <param name="start"></param>
    /// <returns></returns>
    public string GetString(int start)
    {
        int end = 0;
        return GetString(start, ref end);
    }

    /// <summary>
    /// 添加Int16类型
    /// </summary>
    /// <param name="num"></param>
    public void AddInt16(short num)
    {
        byte[] longBytes = BitConverter.GetBytes(num);
        if (bytes == null)
            bytes = longBytes;
        else
            bytes = bytes.Concat(longBytes).ToArray();
    }
    /// <summary>
    /// 解析Int16类型
    /// </summary>
    /// <param name="start"></param>
    /// <param name="end"></param>
    /// <returns></returns>
    public short GetInt16(int start, ref int end)
    {
        if (bytes == null)
        {
            return 0;
        }
        if (bytes.Length < start + 2)
        {
            return 0;
        }
        end = start + 2;
        return BitConverter.ToInt16(bytes, start);
    }
    /// <summary>
    /// 添加Int类型
    /// </summary>
    /// <param name="num"></param>
    public void AddInt(int num)
    {
        // Four bytes in host byte order, with no prefix.
        byte[] longBytes = BitConverter.GetBytes(num);
        if (bytes == null)
            bytes = longBytes;
        else
            bytes = bytes.Concat(longBytes).ToArray();
    }
    /// <summary>
    /// 解析int类型
    /// </summary>
    /// <returns></returns>
    public int GetInt(int start, ref int end)
    {
        if (bytes == null)
        {
            return 0;
        }
        // Needs 4 bytes from start. Otherwise it returns 0 and leaves end unchanged.
        if (bytes.Length < start + 4)
        {
            return 0;
        }
        end = start + 4;
        return BitConverter.ToInt32(bytes, start);
    }

    public int GetInt(int start)
    {
        int end = 0;
        return GetInt(start, ref end);
    }

    /// <summary>
    /// 添加float 
    /// </summary>
    /// <param name="num"></param>
    public void AddFloat(float num)
    {
        byte[] longBytes = BitConverter.GetBytes(num);
        if (bytes == null)
            bytes = longBytes;
        else
            bytes = bytes.Concat(longBytes).ToArray();
    }
    /// <summary>
    /// 解析float
    /// </summary>
    /// <param name="start"></param>
    /// <param name="end"></param>
    /// <returns></returns>
    public float GetFloat(int start, ref int end)
    {
        if (bytes == null)
        {
            return 0;
        }
        // Same rule as GetInt: 4 bytes from start are needed, otherwise 0 is returned and end is
        // left unchanged.
        if (bytes.Length < start + 4)
        {
            return 0;
        }
        end = start + 4;
        return BitConverter.ToSingle(bytes, start);
    }
    public float GetFloat(int start)
    {
        int end = 0;
        return GetFloat(start, ref end);
    }


    /// <summary>
    /// 获得字符串长度
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    public static int GetLength(string str)
    {
        // ASCIIEncoding turns every non-ASCII char into '?' (63), and each of those counts as 2.
        // Example: "a中" gives 3. A literal '?' is read as a space first, so it counts as 1. A null
        // str throws.
        if (str.Length == 0)
            return 0;
        ASCIIEncoding ascii = new ASCIIEncoding();
        int tempLen = 0;
        byte[] s = ascii.GetBytes(str.Replace('?', ' '));
        for (int i = 0; i < s.Length; i++)
        {
            if ((int)s[i] == 63)
            {
                tempLen += 2;
            }
            else
            {
                tempLen += 1;
            }
        }
        return tempLen;
    }
}
