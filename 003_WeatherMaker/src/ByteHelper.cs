/*
 * Converts bytes to and from text and writes numbers into existing byte arrays. The ToHex
 * overloads append each byte's two-digit form, which is uppercase unless a format is given, and
 * ToStr/Utf8ToStr decode text. The WriteTo overloads store values little-endian at an offset
 * without growing the array, so the caller must leave room. StrToHexByte returns the UTF-8 bytes
 * of its text, which WriteTo(string) copies in.
 */
using System;
using System.Text;


public static class ByteHelper
{
    public static string ToHex(this byte b)
    {
        return b.ToString("X2");
    }
    public static string ToHex(this byte[] bytes)
    {
        StringBuilder result = new StringBuilder();
        foreach (byte b in bytes)
        {
            result.Append(b.ToString("X2"));
        }
        return result.ToString();
    }

    public static string ToHex(this byte[] bytes, string format)
    {
        StringBuilder result = new StringBuilder();
        foreach (byte b in bytes)
        {
            result.Append(b.ToString(format));
        }
        return result.ToString();
    }

    public static string ToHex(this byte[] bytes, int offset, int count)
    {
        StringBuilder result = new StringBuilder();
        // Reads bytes[offset] through bytes[offset + count - 1]. A range past the end throws
        // IndexOutOfRangeException, and count 0 gives an empty string.
        for (int i = offset; i < offset + count; ++i)
        {
            result.Append(bytes[i].ToString("X2"));
        }

        return result.ToString();
    }

    public static string ToStr(this byte[] bytes)
    {
        // Encoding.Default depends on the runtime and system, so the same bytes can decode
        // differently here than through Utf8ToStr.
        return Encoding.Default.GetString(bytes);
    }
    public static string ToStr(this byte[] bytes, int index, int count)
    {
        return Encoding.Default.GetString(bytes, index, count);
    }
    public static string Utf8ToStr(this byte[] bytes)
    {
        return Encoding.UTF8.GetString(bytes);
    }

    public static string Utf8ToStr(this byte[] bytes, int index, int count)
    {
        return Encoding.UTF8.GetString(bytes, index, count);
    }

    public static void WriteTo(this byte[] bytes, int offset, uint num)
    {
        // Least significant byte first: 0x12345678 at offset 0 becomes 78 56 34 12.
        bytes[offset] = (byte)(num & 0xff);
        bytes[offset + 1] = (byte)((num & 0xff00) >> 8);
        bytes[offset + 2] = (byte)((num & 0xff0000) >> 16);
        bytes[offset + 3] = (byte)((num & 0xff000000) >> 24);
    }
    public static void WriteTo(this byte[] bytes, int offset, int num)
    {
        bytes[offset] = (byte)(num & 0xff);
        bytes[offset + 1] = (byte)((num & 0xff00) >> 8);
        bytes[offset + 2] = (byte)((num & 0xff0000) >> 16);
        // The uint mask keeps the top byte correct for negative numbers: -1 writes FF FF FF FF.
        bytes[offset + 3] = (byte)((num & 0xff000000u) >> 24);
    }

    public static void WriteTo(this byte[] bytes, int offset, byte num)
    {
        bytes[offset] = num;
    }
    public static void WriteTo(this byte[] bytes, int offset, string data)
    {
        // Copies the UTF-8 bytes with no length prefix, so "ab" fills offset and offset + 1.
        byte[] byteData = StrToHexByte(data);
        for (int i = 0; i < byteData.Length; i++)
        {
            bytes[offset + i] = byteData[i];
        }
    }
    public static void WriteTo(this byte[] bytes, int offset, short num)
    {
        bytes[offset] = (byte)(num & 0xff);
        bytes[offset + 1] = (byte)((num & 0xff00) >> 8);
    }

    public static void WriteTo(this byte[] bytes, int offset, ushort num)
    {
        bytes[offset] = (byte)(num & 0xff);
        bytes[offset + 1] = (byte)((num & 0xff00) >> 8);
    }
    public static string ByteToHexStr(byte[] bytes)
    {
        // Decodes UTF-8 text rather than hex, and a null array yields an empty string.
        string returnStr = "";
        if (bytes != null)
        {
            returnStr = System.Text.Encoding.UTF8.GetString(bytes);
        }
        return returnStr;
    }
    /// <summary>
    /// 字符串转16进制字节数组
    /// </summary>
    /// <param name="hexString"></param>
    /// <returns></returns>
    public static byte[] StrToHexByte(string hexString)
    {

        int length = BitConverter.GetBytes(System.Text.Encoding.UTF8.GetBytes(hexString).Length).Length;
        return System.Text.Encoding.UTF8.GetBytes(hexString);
    }
    /// <summary>
    /// 合并两个字节数组
    /// 返回合并的结果
    /// </summary>
    /// <param name="originalBytes">待添加的长度数组</param>
    /// <param name="newBytes">添加的数据</param>
    /// <returns></returns>
    public static byte[] AddLengthToByteArry(byte[] newBytes, byte[] originalBytes)
    {
        // The result holds newBytes first, then originalBytes: [1,2] and [3] give [1,2,3].
        byte[] addLengthAfterbyte = new byte[newBytes.Length + originalBytes.Length];
        System.Buffer.BlockCopy(newBytes, 0, addLengthAfterbyte, 0, newBytes.Length);
        System.Buffer.BlockCopy(originalBytes, 0, addLengthAfterbyte, newBytes.Length, originalBytes.Length);
        return addLengthAfterbyte;
    }
}
