/*
 * Bundles many unrelated game helpers on one MonoBehaviour singleton that Awake publishes through
 * _Instance: flag-gated logging, port lookup, date and string parsing, random drop rolls,
 * ID-number checks, touch camera control, blocking HTTP calls and FairyGUI list renderers. The
 * sensitive-word filter builds a character trie from Words in Init, scans text in WordsCheck, then
 * masks or groups the hits. GetCheckWordResult reloads the word list that a once-a-day download
 * caches in PlayerPrefs. Each SetVirtualList* method pairs a renderer with one public list field,
 * so callers fill that field, and any parallel list the renderer also reads, before calling it.
 * The typewriter effect shares static state and advances only while OnStartWriter is called every
 * frame.
 */
using UnityEngine;
using UnityEngine.Networking;
using FairyGUI;
using System;
using System.Threading.Tasks;

using System.Text;
using Spine.Unity;
using System.Text.RegularExpressions;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Security.Cryptography;
using System.Collections;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.Serialization.Formatters.Binary;

/// <summary>
/// Almost everything here is an instance member reached through _Instance, so the component must
/// sit on an active scene object and its Awake must have run first.
/// </summary>
public class SystemHelp : MonoBehaviour
{
    /// <summary>
    /// Stays null until the first Awake runs; a second SystemHelp in the scene overwrites it with
    /// whichever Awake runs last.
    /// </summary>
    public static SystemHelp _Instance;

    //调试信息
    public bool _DebugLog;
    /// <summary>
    /// Each of these flags gates exactly one Debug* method below and is read on every call, so
    /// toggling it in the Inspector at runtime takes effect at once.
    /// </summary>
    public bool _DebugWarning;
    public bool _DebugError;
    public bool _DebugNetMessage;
    public bool _DebugProName;
    public bool _DebugProNameMessage;
    public bool _DebugDrawRay;
    public bool _DebugHeart;
    public bool _DebugABLoad;
    public bool _DebugNetMessageLength; //打印每个网络协议的长度
    public bool _DebugNetMessageLastName; //打印上一个网络协议的长度
    public bool _DebugIPAndLength;
    public bool _DebugKCP;

    //Lua
    public bool _LuaDebug;
    public bool _LuaDebugBackName;

    public bool _IsReLogin;
    public bool _Cheat;

    /// <summary>
    /// Walks ports 5000 to 5999 and returns the first one that PortIsAvailable accepts, or -1 when
    /// every port in that range is taken. Nothing reserves the port, so another process can take it
    /// before the caller binds it.
    /// </summary>
    public int GetFirstAvailablePort()
    {
        int MAX_PORT = 6000;
        for (int port = 5000; port < MAX_PORT; port++)
        {
            if (PortIsAvailable(port)) { return port; }
        }
        return -1;
    }
    /// <summary>
    /// 获取所有已占用端口
    /// </summary>
    /// <returns></returns>
    public System.Collections.IList PortIsUsed()
    {
        // Gathers TCP listeners, UDP listeners and the local end of every active TCP connection
        // into one list; a port can appear several times and is not deduplicated.
        IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
        IPEndPoint[] ipsTCP = ipGlobalProperties.GetActiveTcpListeners();
        IPEndPoint[] ipsUDP = ipGlobalProperties.GetActiveUdpListeners();
        TcpConnectionInformation[] tcpConnInfoArray = ipGlobalProperties.GetActiveTcpConnections();
        System.Collections.IList allPorts = new System.Collections.ArrayList();
        foreach (IPEndPoint ep in ipsTCP) allPorts.Add(ep.Port);
        foreach (IPEndPoint ep in ipsUDP) allPorts.Add(ep.Port);
        foreach (TcpConnectionInformation conn in tcpConnInfoArray) allPorts.Add(conn.LocalEndPoint.Port);
        return allPorts;
    }

    /// <summary>
    /// Rebuilds the whole PortIsUsed list on each call and does a linear scan, so
    /// GetFirstAvailablePort queries the OS tables once for every port it tries.
    /// </summary>
    public bool PortIsAvailable(int port)
    {
        bool isAvailable = true;
        foreach (int p in PortIsUsed())
        {
            if (p == port)
            {
                isAvailable = false; break;
            }
        }
        return isAvailable;
    }

    /// <summary>
    /// Runs before any Start in the scene, so other components may read _Instance from their own
    /// Start.
    /// </summary>
    void Awake()
    {
        _Instance = this;
    }

    /// <summary>
    /// Resets the per-instance typewriter timer and switches the shared static isActive on, so the
    /// text effect is live as soon as this component starts.
    /// </summary>
    void Start()
    {
        timer = 0;
        isActive = true;
        charsPerSecond = Mathf.Max(charsPerSecond, charsPerSecond);
    }


    /// <summary>
    /// A null format is dropped silently; otherwise the text goes through string.Format rules, so
    /// placeholders such as {0} must match the supplied args or Unity throws a FormatException.
    /// </summary>
    public void DebugLog(string format, params object[] args)
    {
        if (format != null && _DebugLog) 
        {
            Debug.LogFormat(format, args);
        }
    }

    public void DebugWarning(string format, params object[] args)
    {
        if (format != null && _DebugWarning)
        {
            Debug.LogWarningFormat(format, args);
        }
    }

    public void DebugError(string format, params object[] args)
    {
        if (format != null && _DebugError)
        {
            Debug.LogErrorFormat(format, args);
        }
    }

    public void DebugProName(string format, params object[] args)
    {
        if (format != null && _DebugProName)
        {
            Debug.LogFormat(format, args);
        }
    }

    public void DebugProNameMessage(string format, params object[] args)
    {
        if (format != null && _DebugProNameMessage)
        {
            Debug.LogFormat(format, args);
        }
    }

    public void DebugNetMessage(string format, params object[] args)
    {
        if (format != null && _DebugNetMessage)
        {
            Debug.LogFormat(format, args);
        }
    }

    public void DebugNetMessageLength(string format, params object[] args)
    {
        if (format != null && _DebugNetMessageLength)
        {
            Debug.LogFormat(format, args);
        }
    }

    public void DebugNetMessageLastName(string format, params object[] args)
    {
        if (format != null && _DebugNetMessageLastName)
        {
            Debug.LogFormat(format, args);
        }
    }

    /// <summary>
    /// Writes at error level even though it is a diagnostic toggle, so its output shows in
    /// error-only log filters.
    /// </summary>
    public void DebugIPAndLength(string format, params object[] args)
    {
        if (format != null && _DebugIPAndLength)
        {
            Debug.LogErrorFormat(format, args);
        }
    }

    /// <summary>
    /// Also logs at error level, the same as DebugIPAndLength.
    /// </summary>
    public void DebugKCP(string format, params object[] args)
    {
        if (format != null && _DebugKCP)
        {
            Debug.LogErrorFormat(format, args);
        }
    }

    public void DebugABLoad(string format, params object[] args)
    {
        if (format != null && _DebugABLoad)
        {
            Debug.LogFormat(format, args);
        }
    }

    /// <summary>
    /// The drawn segment runs from ray.origin along direction times length in the Scene view for
    /// one frame; with a non-unit direction the visible length is length times the direction's
    /// magnitude.
    /// </summary>
    public void DebugDrawRay(Ray2D ray,float length)
    {
        if (_DebugDrawRay)
        {
            Debug.DrawRay(ray.origin, ray.direction * length, Color.red);
        }
    }

    public void HttpsDownFile()
    {

    }

    /// <summary>
    /// Both strings go through Convert.ToDateTime with the current culture; the result is true only
    /// when the two instants are identical, because TotalDays is zero only for a zero span. Two
    /// times one hour apart on the same day give about 0.0417 days and return false. A string that
    /// cannot be parsed throws.
    /// </summary>
    public bool CompareTimeSome(string oneTime, string twoTime)
    {
        TimeSpan ts = Convert.ToDateTime(oneTime) - Convert.ToDateTime(twoTime);
        if (ts.TotalDays == 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// 日期比较大小
    /// </summary>
    /// <param name="time1"></param>
    /// <param name="time2"></param>
    /// <returns></returns>
    public int TimeCompare(string time1,string time2)
    {
      // Returns DateTime.Compare's sign: negative when time1 is earlier, zero when equal, positive
      // when later; unparseable input throws FormatException.
      return DateTime.Compare(Convert.ToDateTime(time1), Convert.ToDateTime(time2));
    }

    /// <summary>
    /// Returns 0 when str1 &lt;= nowstr &lt;= str2 with both ends inclusive, -1 when now is before
    /// the start, 1 when now is after the end and -2 when any string fails IsTime. Example: start
    /// 10:00, end 12:00, now 13:00 gives TimeCompare(10:00,13:00) = -1 and TimeCompare(12:00,13:00)
    /// = -1, which selects the branch returning 1.
    /// </summary>
    public int TimeCompareIsIn(string str1,string str2,string nowstr)
    {
        if(!IsTime(str1)||!IsTime(str2)|| !IsTime(nowstr))
        {
            return -2;
        }
        int time1TimeNow = TimeCompare(str1,nowstr);
        int time2TimeNow = TimeCompare(str2,nowstr);
        if(time1TimeNow <=0 && time2TimeNow >= 0)
        {
            return 0;
        }
        else if(time1TimeNow > 0)
        {
            return -1;
        }
        else if(time2TimeNow < 0)
        {
            return 1;
        }
        return -2;
    }

    /// <summary>
    /// 是否是日期格式的,不会格式化字符串
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    public bool IsTime(string str)
    {
        // Any parse failure, a null string included, is caught and reported through DebugError, so
        // the message only appears when _DebugError is set; the parsed value is thrown away.
        try
        {
            DateTime dt = DateTime.Parse(str);
            return true;
        }
        catch
        {
            DebugError("不是格式" + str);
            return false;
        }
    }

    public string GetNowDataTime()
    {
        // Local time in a 24-hour, zero-padded form that IsTime and Convert.ToDateTime read back,
        // so values from here can feed the comparison helpers.
        return System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
    }

    /// <summary>
    /// Whole seconds since the Unix epoch in UTC. Convert.ToInt64 rounds the fractional seconds to
    /// the nearest integer, with halves going to even, rather than truncating, so the value can be
    /// one second ahead of the floor.
    /// </summary>
    public static long GetTimeStamp()
    {
        var tts = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0));
        return Convert.ToInt64(tts.TotalSeconds);
    }

    /// <summary>
    /// time1-time2
    /// </summary>
    /// <param name="time1"></param>
    /// <param name="time2"></param>
    public TimeSpan DeltTime(string time1, string time2)
    {
        // When either string fails to parse this returns TimeSpan.Zero, which cannot be told apart
        // from two equal times; the order is time1 minus time2, so an earlier time1 gives a
        // negative span.
        if (!IsTime(time1) || !IsTime(time2))
        {
            return new TimeSpan();
        }
        return Convert.ToDateTime(time1) - Convert.ToDateTime(time2);
    }

    /// <summary>
    /// Queues 10001 messages, for i from 0 through 10000 inclusive, each holding a fixed tag
    /// string, a formatted string and the index, all registered with NetTestA as the reply handler;
    /// count is returned unchanged as 0.
    /// </summary>
    public int NetTest()
    {
        int count = 0;

        List<int> list = new List<int>();
        
        for (int i = 0; i <= 10000; i++)
        {
            ProtocolBytes msg = new ProtocolBytes();
            msg.AddString("TestNet");
            msg.AddString(string.Format("{0}_小明和他的小朋友们", i));
            msg.AddInt(i);
            // Each message is a fresh ProtocolBytes instance, so the sends do not share a buffer.
            NetEvent._Instant.SendProData(NetTestA, msg);
        }

        Debug.Log("丫丫");

        return count;
    }

    /// <summary>
    /// Reply handler for NetTest; it only logs and ignores the payload.
    /// </summary>
    public void NetTestA(ProtocolBytes protocolBytes)
    {
        Debug.Log("哈哈哈来了结束了");
    }


    ////////////////////////////文字逐渐显示/////////////////////////
    public static float charsPerSecond = 0.1f;
    /// <summary>
    /// charsPerSecond is really the delay in seconds between revealed characters, because
    /// OnStartWriter compares the timer against it, so 0.1 reveals about ten characters a second.
    /// Both statics are shared by every instance and every text field being typed.
    /// </summary>
    public static bool isActive = false;

    /// <summary>
    /// Accumulates Time.deltaTime between reveals and goes back to zero after each character.
    /// </summary>
    private float timer; //计时
    /// <summary>
    /// Count of characters shown so far; only OnFinish resets it, so it carries over between calls
    /// for the same text.
    /// </summary>
    private int currentPos; //当前到达的位置

    /// <summary>
    /// Only flips the shared flag; timer and currentPos are left as they are, so typing resumes
    /// from the last position unless OnFinish has reset them.
    /// </summary>
    public void StartEffect()
    {
        if (!isActive)
        {
            isActive = true;
        }
    }

    /// <summary>
    /// Must be called once per frame, for example from Update, with the same field and text until
    /// it finishes. Each call adds one frame's deltaTime and reveals at most one character, so a
    /// long frame never skips ahead. Example with "abc" and 0.1: after about 0.1 s it shows "a",
    /// after 0.2 s "ab", and at 0.3 s currentPos reaches 3 and OnFinish writes "abc".
    /// </summary>
    public void OnStartWriter(GTextField txt, string words)
    {
        if (isActive)
        {
            timer += Time.deltaTime;
            if (timer >= charsPerSecond)
            {
                timer = 0.0f;
                currentPos += 1;
                // The prefix is written only while it is shorter than the text; the full string is
                // always written by OnFinish. An empty text finishes on the first tick because
                // currentPos 1 is already >= 0.
                if (currentPos < words.Length)
                {
                    //每次显示一个长度为currentPos的字符串
                    txt.text = words.Substring(0, currentPos);
                }
                // Reaching the end resets the shared statics, which also stops any other writer
                // that is running at the same moment.
                if (currentPos >= words.Length)
                {
                    OnFinish(txt, words);      //所有文字显示完成
                }
            }
        }
    }

    /// <summary>
    /// Calling this directly skips the animation: it writes the full text and clears isActive,
    /// timer and currentPos, so the next effect needs StartEffect before it advances.
    /// </summary>
    public void OnFinish(GTextField txt, string words)
    {
        isActive = false;
        timer = 0.0f;
        currentPos = 0;
        txt.text = words;
        words = "";
    }
    /////////////////////////////文字逐渐显示/////////////////////////

    private int Randon(int nMinVal, int nMaxVal)
    {
        // Every call creates a new System.Random seeded with four cryptographic random bytes, so
        // rapid calls do not repeat the same seed.
        var rngCsp = new RNGCryptoServiceProvider();
        byte[] randomNumber = new byte[4];
        rngCsp.GetBytes(randomNumber);
        System.Random rnd = new System.Random(BitConverter.ToInt32(randomNumber, 0));

        // Equal bounds return that value directly; reversed bounds are swapped next, so the
        // argument order does not matter.
        if (nMinVal == nMaxVal)
        {
            return nMaxVal;
        }
        if (nMinVal > nMaxVal)
        {
            var t = nMaxVal;
            nMaxVal = nMinVal;
            nMinVal = t;
        }
        // The result lies in [min, max) with max excluded. Example: Randon(10, 20) with Next() =
        // 12345 gives 12345 % 10 = 5, so 15.
        return ((rnd.Next() % (nMaxVal - nMinVal)) + nMinVal);
    }

    /// <summary>
    /// Probabilities of 1 or more always drop and 0 or less never drop; everything between goes
    /// through the range roll below.
    /// </summary>
    public bool IsDropItem(float fProbaVal)
    {
        if (fProbaVal >= 1.0f)
        {
            return true;
        }
        if (fProbaVal <= 0.0f)
        {
            return false;
        }
        var nProbaVal = 0;
        // Draws n from [100p, 100/p + 100). For p = 0.5 that is [50, 300), which holds 250 values.
        nProbaVal = Randon((int)(100 * fProbaVal) , (int)(100/ fProbaVal +100));

        // Compares floor(1/p) with the hundreds digit of n. For p = 0.5 the target is 2, so n in
        // 200 to 299 succeeds: 100 of 250 values, a 40% rate.
        if ((int)(100/fProbaVal/ 100) == (int)(nProbaVal/ 100))
        {
            return true;
        }
        else
        {
            return false;// drop nothing.
        }
    }

    /// <summary>
    /// Rolls an integer against a power-of-ten scale one digit longer than 1/p and succeeds when
    /// roll &lt;= p * scale. For p = 0.01, 1/p = 100 has three digits, so the scale is 1000 and
    /// rolls 1 to 10 succeed, which is 1%.
    /// </summary>
    public bool IsDropItem2(float fProbaVal)
    {
        if (fProbaVal >= 1.0f)
        {
            return true;
        }

        if (fProbaVal <= 0.0f)
        {
            return false;
        }

        // The int cast truncates: p = 0.3 gives 3 and p = 0.9 gives 1, so both end up with a scale
        // of 10.
        int intProbaVal = (int)(1f / fProbaVal);//100

        int intProbaValLength = intProbaVal.ToString().Length;//3 
        string str100 = "1";//字符
        for (int i = 0; i < intProbaValLength; i++)//当前是3位
        {
            str100 += "0";
        }
        // Builds "1" followed by as many zeros as 1/p has digits: 3 becomes 10 and 100 becomes
        // 1000. The success chance is floor(p * scale) / scale, so p = 0.9 on a scale of 10 gives
        // 9 of 10.
        intProbaVal = int.Parse(str100);//要随机 100-1000
        // UnityEngine.Random.Range with int arguments excludes the upper bound, hence the +1 to
        // make scale itself reachable.
        int RandomVal = UnityEngine.Random.Range(1, intProbaVal + 1);
        Debug.Log("随机：" + RandomVal);

        // The threshold compares with a float, so the roll succeeds for every integer up to
        // floor(p * scale).
        if (RandomVal <= fProbaVal * intProbaVal)
        {
            return true;
        }
        else
        {
            return false;// drop nothing.
        }
    }

    /// <summary>
    /// Same scheme as IsDropItem2 with a scale ten times larger, and the roll comes from
    /// System.Random seeded by a fresh Guid's hash instead of Unity's generator.
    /// </summary>
    public bool IsDropItem3(float fProbaVal)
    {
        if (fProbaVal >= 1.0f)
        {
            return true;
        }

        if (fProbaVal <= 0.0f)
        {
            return false;
        }

        int intProbaVal = (int)(1f / fProbaVal);//100

        int intProbaValLength = intProbaVal.ToString().Length;//3 
        string str100 = "1";//字符
        for (int i = 0; i < intProbaValLength; i++)//当前是3位
        {
            str100 += "0";
        }

        // For p = 0.01 the scale becomes 10000 and rolls 1 to 100 succeed, so the finer scale
        // keeps more of p's digits.
        intProbaVal = int.Parse(str100) * 10;//要随机 100-1000
        
        Guid newGuid1 = Guid.NewGuid();
       var newGuid11 = newGuid1.GetHashCode();
        System.Random newRan1 = new System.Random(Guid.NewGuid().GetHashCode());

        // Next excludes its upper bound, so rolls run from 1 to intProbaVal inclusive.
        int RandomVal = newRan1.Next(1, intProbaVal+1); 
        Debug.Log("随机：" + RandomVal);

        if (RandomVal <= fProbaVal * intProbaVal)
        {
            return true;
        }
        else
        {
            return false;// drop nothing.
        }
    }

    /// <summary>
    /// 获取指定范围内的真随机数
    /// </summary>
    /// <param name="min"></param>
    /// <param name="max"></param>
    /// <returns></returns>
    public static int GetIntNum(int min, int max)
    {
        // Returns a value in [min, max) with max excluded; min greater than max makes Random.Next
        // throw ArgumentOutOfRangeException. A new crypto-seeded generator is built on every call.
        var rngCsp = new RNGCryptoServiceProvider();
        byte[] randomNumber = new byte[4];
        rngCsp.GetBytes(randomNumber);
        System.Random rnd = new System.Random(BitConverter.ToInt32(randomNumber, 0));

        return rnd.Next(min, max);
    }

    /// <summary>
    /// 检测字符串是否只包含大小英文字母和数字
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public bool IsNumAndEnCh(string input)
    {
        // The string must be one or more ASCII letters or digits from start to end; an empty
        // string returns false.
        Regex r = new Regex("^[A-Za-z0-9]+$");
        return r.IsMatch(input);
    }

    /// <summary>
    /// 是否中文
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    public bool CheckString(string str)
    {
        // Returns true as soon as one UTF-16 char falls in the range IsChinese checks; an empty
        // string returns false.
        char[] cs = str.ToCharArray();
        if (str != null)
        {
            for (int i = 0; i < cs.Length; i++)
            {
                if (IsChinese(cs[i]) == true)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// 是否中文
    /// </summary>
    /// <param name="c"></param>
    /// <returns></returns>
    public bool IsChinese(char c)
    {
        // Inclusive check on a single UTF-16 unit, so characters outside this block, including any
        // stored as surrogate pairs, count as not Chinese.
        return c >= 0x4e00 && c <= 0x9fa5;
    }

    /// <summary>
    /// 是否有字符或者中文
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public bool IsHaveOther(string input)
    {
        // True only when every character is in that CJK range, an ASCII letter or a digit; any
        // space, punctuation or other symbol, and an empty string, give false.
        Regex r = new Regex(@"^[\u4E00-\u9FA5A-Za-z0-9]+$");
        return r.IsMatch(input);
    }

    /// <summary>
    /// 字符换行符
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    public string CharLine(string str)
    {
        // Puts a newline between characters so the text can be shown vertically: "abc" becomes
        // "a\nb\nc" with no trailing newline. It works per UTF-16 unit, so surrogate pairs are
        // split.
        char[] charString = str.ToCharArray();
        string str2 = "";
        for (int i = 0; i < charString.Length; i++)
        {
            if (i != charString.Length - 1)
            {
                str2 = str2 + charString[i].ToString() + "\n";
            }
            else
            {
                str2 = str2 + charString[i].ToString();
            }
        }
        return str2;
    }

    /// <summary>
    /// 把字符串换成为数组
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    public string[] StringLines(string str)
    {
        // One single-character string per UTF-16 unit: "ab" gives {"a", "b"} and an empty string
        // gives an empty array.
        char[] charString = str.ToCharArray();
        string[] lines = new string[charString.Length];
        for (int i = 0; i < charString.Length; i++)
        {
            lines[i] = charString[i].ToString();
        }
        return lines;
    }

    /// <summary>
    /// Saturdays and Sundays return true without any network call. Other days post the date as
    /// yyyyMMdd and count as a holiday only when the body is exactly "2"; any other body or any
    /// exception yields false.
    /// </summary>
    public static async Task<bool> IsHolidayByDate(DateTime date)
    {
        var isHoliday = false;
        var wc = new System.Net.WebClient();
        var nvcToPost = new System.Collections.Specialized.NameValueCollection()
        {
            { "d", date.ToString("yyyyMMdd") } // post d参数不能缺失，格式要求为yyyyMMdd
        };

        try
        {
            var dayOfWeek = date.DayOfWeek;
            
            // The weekend check sits inside the try but cannot throw, so it never reaches the
            // catch.
            if (dayOfWeek == System.DayOfWeek.Sunday || dayOfWeek == System.DayOfWeek.Saturday)
                return true; //如果已知是周六或周日，直接返回TRUE
           
            var result = await wc.UploadValuesTaskAsync("http://tool.bitefu.net/jiari/", "POST", nvcToPost);
            var resultStr = System.Text.Encoding.UTF8.GetString(result);
            // The comparison is exact, so a body with extra whitespace or a newline around "2"
            // counts as not a holiday.
            if (resultStr == "2")
                isHoliday = true;

        }
        catch
        {
            // Network, timeout and decoding errors all collapse to false, which cannot be told
            // apart from a working day.
            isHoliday = false; //出错的话返回FALSE
        }

        return isHoliday;
    }

    /// <summary>
    /// string转Chat[]
    /// </summary>
    /// <param name="msg"></param>
    /// <returns></returns>
    public char[] StringToChar(string str)
    {
       return str.ToCharArray();
    }

    public int StringToInt(string msg)
    {
        // Parses with the current culture and throws FormatException or OverflowException on bad
        // input rather than returning a default.
        return int.Parse(msg);
    }

    public float StringToFloat(string msg)
    {
        // Invariant culture makes "1.5" parse as 1.5 on every device locale; float.Parse's default
        // style also accepts thousands separators, so "1,5" reads as 15.
        return float.Parse(msg, System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// 主要用于重力反转
    /// </summary>
    /// <param name="msg"></param>
    public string[] SpiltMoves(string msg)
    {
        // Splits only on the full-width comma '，'; an ASCII ',' is left inside the pieces.
        return msg.Split('，');
    }

    /// <summary>
    /// 通用法。优点：对用故事求成，分开符号数量随机 
    /// </summary>
    /// <param name="msg"> "aa||bb|cc", </param>
    /// <param name="sym"> "|"以这个符号分开</param>
    /// <returns></returns>
    public string[] SplitString(string msg, string sym)
    {
            // sym is a regular expression, not a literal, so metacharacters such as '|' or '.'
            // keep their regex meaning; plain separators like ',' and ':' match themselves.
            // IgnoreCase makes letter separators case-insensitive.
            return Regex.Split(msg, sym, RegexOptions.IgnoreCase);
    }

    public int[] SplitStringToNum(string msg, string sym)
    {
        // Every piece goes through int.Parse, so an empty piece from a doubled or trailing
        // separator throws: "5::7" split on ":" gives {"5", "", "7"} and fails on the empty one.
        string[] array = Regex.Split(msg, sym, RegexOptions.IgnoreCase);

        int[] numArray = new int[array.Length];

        for(int i = 0; i < array.Length;i++)
        {
            numArray[i] = int.Parse(array[i]);
        }
        return numArray;
    }

    /// <summary>
    /// 通用法。优点：对用故事求成，分开符号数量随机,除去NUM，就一样了
    /// </summary>
    /// <param name="msg"> “5::7”, </param>
    /// <param name="sym">以这个符号分开</param>
    /// <param name="num">取第几个</param>
    /// <returns></returns>

    public string SplitStringNum(string msg, string sym,int num)
    {
        // Indexes the split result directly: "5::7" with ":" gives {"5", "", "7"}, so num 2
        // returns "7" and num 3 throws IndexOutOfRangeException.
        return Regex.Split(msg, sym, RegexOptions.IgnoreCase)[num];
    }

    /// <summary>
    /// 检查第一次字符是
    /// </summary>
    /// <param name="str">A</param>
    /// <param name="str2">A</param>
    /// <returns></returns>
    public bool StartWith(string str,string str2)
    {
        // string.StartsWith(string) compares using the current culture; a null str2 throws.
        return str.StartsWith(str2);
    }

    /// <summary>
    /// Returns a list whose first entry is the numeric status as text, followed by one message for
    /// known codes; codes without a case, such as 113 or 115, give a one-element list. Nothing here
    /// catches, so network errors and unexpected bodies throw to the caller.
    /// </summary>
    public List<string> ActivateionCode(string key,string userid)
    {
        List<string> str = new List<string>();
        List<string> str2 = new List<string>();
        // The status is read as the integer after the first ':' of the first comma-separated
        // field, so a body starting {"k":100, yields 100; any other shape throws while parsing.
        int i = int.Parse( GetActivationCode(key,"YOUR_GAME_ID", "YOUR_SECURE_KEY", userid).Split(',')[0].Split(':')[1]);
        str.Add(i.ToString());
        switch (i)
        {
            case 100:
                str.Add("激活码验证正确");
                break;
            case 101:
                str.Add("请求过期,请校验本地时间，标准北京时间");
                break;
            case 102:
                str.Add("token错误");
                break;
            case 103:
                str.Add("激活码非法");
                break;
            case 104:
                str.Add("激活码不存在");
                break;
            case 105:
                str.Add("快爆接口维护中");
                break;
            case 106:
                str.Add("激活码还未开始使用");
                break;
            case 107:
                str.Add("激活码已过期");
                break;
            case 108:
                str.Add("激活码已被使用");
                break;
            case 109:
                str.Add("快爆数据处理异常");
                break;
            case 110:
                str.Add("请求非法");
                break;
            case 111:
            // Codes 111, 112, 114 and 116 fall through to one shared message.
            case 112:
            case 114:
            case 116:
                str.Add("联系开发商");
                break;
        }
        return str;
    }

    /// <summary>
    /// Signs the request with an MD5 of a token built from the current Unix timestamp and the code,
    /// then posts the form fields synchronously and returns the raw response body.
    /// </summary>
    private string GetActivationCode(string key,string gid, string secure, string userid)
    {
        // The token combines the timestamp and the key inside fixed marker characters, and the
        // server is sent the same timestamp in "ts"; a clock far from the server's produces the
        // 101 status handled above.
        string token = string.Format("#kb2{0}|{1}$", GetTimeStamp().ToString(), key);
        string md5Str = GetMD5(token);
      Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters.Add("ac", "checkkey");
        parameters.Add("ts", string.Format("{0}", GetTimeStamp().ToString()));
        parameters.Add("key", key??"");
        parameters.Add("gid", gid??"");
        parameters.Add("secure", secure??"");
        parameters.Add("device", userid??"");
        parameters.Add("token", md5Str??"");
        string url = "http://huodong.4399.com/hykb/admincdkey/codesapi.php";

        return Post(url, parameters);
    }

    /// <summary>
    /// Root of the word trie; its Item 'R' is only a marker and is never matched, since WordsCheck
    /// always starts from its Child list. Stays null until Init runs.
    /// </summary>
    public ItemTree Library { get ; private set ; }

    /// <summary>
    /// 敏感词
    /// </summary>
    public string[] Words { get; protected set; }

    /// <summary>
    /// 初始化 词树
    /// </summary>
    private void Init()
    {
        // With no word list, a single empty word is used; CreateTree skips it and returns an empty
        // child list, so every check finds nothing instead of failing.
        if (Words == null)
        {
            Words = new string[] { "" };
        }

        Library = new ItemTree()
        {
            Item = 'R',
            IsEnd = false,
            Child = CreateTree(Words)
        };
    }
    /// <summary>
    /// 词树初始化  创建
    /// </summary>
    /// <param name="words"></param>
    /// <returns></returns>
    private List<ItemTree> CreateTree(string[] words)
    {
        // Groups words by first character: the first word with a given first char becomes a new
        // branch, and later words with the same first char are merged into that branch. Example:
        // "ab" then "ac" give a → {b, c}, both marked as ends.
        List<ItemTree> tree = null;
        if (words != null && words.Length > 0)
        {
            tree = new List<ItemTree>();
            foreach (var word in words)
            {
                if (!string.IsNullOrEmpty(word))  //为空 或者 null   则不需要  建词树
                {
                    char first = word[0];   //敏感词 首字
                    // Linear search over the top-level branches, so building costs grows with the
                    // number of distinct first characters.
                    var item = tree.Find(e => e.Item == first);
                    if (item != null)   //首字 在匹配词树中已存在
                    {
                        AddChildTree(item, word);  //延长  药  药水
                    }
                    else
                    {
                        tree.Add(CreateSingleTree(word)); // 帅比
                    }
                }
            }
        }

        return tree;
    }

    /// <summary>
    /// 创建新词树
    /// </summary>
    /// <param name="word"></param>
    /// <returns></returns>
    private ItemTree CreateSingleTree(string word)
    {
        // Builds a one-path chain under a throwaway head node and returns the head's only child,
        // so the result starts at the word's first character. "ab" gives a → b with only b marked
        // IsEnd.
        var tree = new ItemTree();
        ItemTree node = tree;
        for (int i = 0; i < word.Length; i++)
        {
            ItemTree subNode = new ItemTree()
            {
                Item = word[i],
                IsEnd = false,
                Child = null
            };//帅  帅比
            // Every node on the chain gets a one-element child list; the last node keeps Child
            // null, which WordsCheck treats as a leaf.
            node.Child = new List<ItemTree>(){subNode};
            node = subNode;
        }

        node.IsEnd = true;
        // The throwaway head is dropped here; callers only ever see the first-character node.
        return tree.Child.First();
    }

    /// <summary>
    /// 添加子集(词树)
    /// </summary>
    /// <param name="childTree"></param>
    /// <param name="word">比如：  帅比</param>
    private void AddChildTree(ItemTree childTree, string word)
    {
        // Starts at index 1 because childTree already stands for word[0]; existing nodes are
        // followed and missing ones are created, so a repeated word changes nothing.
        ItemTree node = childTree;

        for (int i = 1; i < word.Length; i++)
        {
            char item = word[i];
            var child = node.Child;

            // A node that was a leaf gets its first child list here, which turns an earlier word's
            // end into an inner node that still keeps IsEnd.
            if (child == null)
            {
                ItemTree subNode = new ItemTree()
                {
                    Item = item,
                    IsEnd = false,
                    Child = null
                };
                node.Child = new List<ItemTree>() { subNode };
                node = subNode;
            }
            else
            {
                // A matching sibling is reused, so "ab" and "abc" share the a → b path.
                var subNode = child.Find(e => e.Item == item);
                if (subNode == null)
                {
                    subNode = new ItemTree()
                    {
                        Item = item,
                        IsEnd = false,
                        Child = null
                    };
                    child.Add(subNode);

                    node = subNode;
                }
                else
                {
                    node = subNode;
                }
            }
        }
        // Marks the final node, so adding "a" after "ab" makes the existing a node an end too.
        node.IsEnd = true;
    }

    /// <summary>
    /// 检测文本
    /// </summary>
    public string Text { private get; set; }

    /// <summary>
    /// 敏感词检测
    /// </summary>
    /// <param name="text"></param>
    /// <returns></returns>
    private Dictionary<int, char> WordsCheck(string text)
    {
        // Scans text with a cursor in the trie and returns each position that belongs to a
        // completed word, mapped to its character. Init must have built Library first; otherwise a
        // plain Exception is thrown.
        if (Library == null)
        {
            throw new Exception("未设置敏感词库 词树");
        }
        Dictionary<int, char> headWords = new Dictionary<int, char>();

        var node = Library; //把Library设置为Node（节点）
        // Positions of the current partial match; they move into headWords only when a word
        // completes and are dropped on a mismatch.
        List<int> cacheIndex = new List<int>();
        // Last position whose result is settled; after a failed partial match the scan restarts
        // just past it.
        int currIndex = -1;

        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            var newNode = node.Child.Find(e => e.Item == c);  //比如： 帅  

            if (newNode != null)
            {
                cacheIndex.Add(i);

                // A node ends a match when it is marked as a word end or has no children, so a
                // leaf always counts as a complete word.
                if (newNode.IsEnd || newNode.Child == null)
                {
                    if (newNode.Child != null)  //长匹配。。如“逗比” “逗比论坛”   “淘宝”  “淘宝客”即如发现 “逗比”当还有字符时，继续看下去，寻找最长匹配
                    {
                        int next = i + 1;

                        //下一个字符  还在 字典树 里面
                        if (next < text.Length &&
                            newNode.Child.Exists(e => e.Item == text[next]))
                        {
                            // The match is extended only when the very next character continues a
                            // path in the trie. Example with words "ab" and "abcd": in "abcd" all
                            // four positions are recorded, and in "abx" a and b are recorded at b.
                            node = newNode;
                            continue;
                        }
                    }
                    // Positions are flushed in scan order, so headWords receives keys in ascending
                    // order.
                    foreach (var r in cacheIndex)
                    {
                        headWords.Add(r, text[r]);
                    }
                    cacheIndex.Clear();
                    node = Library;
                    currIndex = i;
                }
                else
                {
                    node = newNode;
                }

            }
            else  //不包含
            {
                // On a mismatch the partial match is discarded; if the cursor had left the root, i
                // is rewound so the for loop's increment resumes one character after where the
                // failed match began. Example: word "abc" in text "abx" fails at x and rescans
                // from b.
                cacheIndex.Clear();

                // Checks whether the cursor has left the root, i.e. whether a partial match was in
                // progress.
                if (node.GetHashCode() != Library.GetHashCode())  //node 不等于  Library
                {
                    currIndex++;  //直接向前退
                    i = currIndex;
                    //检测下字典树的首个字符
                    node = Library;
                }
                else
                {
                    //为首个字符  则继续向下遍历
                    currIndex = i;
                }
            }
        }
        // An empty dictionary, never null, when nothing matched.
        return headWords;
    }

    /// <summary>
    /// 敏感词替换
    /// </summary>
    /// <param name="text"></param>
    /// <param name="newChar"></param>
    /// <returns></returns>
    public string SensitiveWordsReplace(string text, char newChar = '*')
    {
        // Replaces each matched position with newChar, so the text keeps its length: with the word
        // "ab", "xaby" becomes "x**y".
        var result = WordsCheck(text);

        if (result != null && result.Keys.Count > 0)
        {
            char[] charArray = text.ToCharArray();

            foreach (var key in result)
            {
                charArray[key.Key] = newChar;
            }

            text = new string(charArray);
        }

        return text;
    }
    
    /// <summary>
    /// 敏感词替换
    /// </summary>
    /// <param name="newChar"></param>
    /// <returns></returns>
    public string SensitiveWordsReplace(char newChar = '*')
    {
        // Works on the Text property, which must be set first; otherwise a plain Exception is
        // thrown.
        if (Text == null)
        {
            throw new Exception("未设置检测文本");
        }
        return SensitiveWordsReplace(Text, newChar);
    }

    /// <summary>
    /// 获取文本中的所有敏感词（只找第一个）
    /// </summary>
    /// <param name="library"></param>
    /// <param name="text"></param>
    /// <returns></returns>
    public List<string> FindSensitiveWords(ItemTree library, string text)
    {
        return FindSensitiveWords(text);
    }
    public List<string> FindSensitiveWords(string text)
    {
        // Joins matched characters at consecutive positions into one string, so adjacent words
        // merge: with "ab" and "cd" both listed, "abcd" yields the single entry "abcd".
        var result = WordsCheck(text);

        if (result != null && result.Keys.Count > 0)
        {
            var last = -1;
            var temp = "";
            var list = new List<string>();

            foreach (var res in result)
            {
                // last starts at -1, so the first hit always opens a new run; any gap in positions
                // closes the current run.
                if (last == -1 || last + 1 == res.Key)
                {
                    temp += res.Value.ToString();
                }
                else
                {
                    list.Add(temp);
                    temp = res.Value.ToString();
                }
                last = res.Key;
            }
            list.Add(temp);

            // Distinct drops repeats: "ab x ab" yields just "ab".
            return list.Distinct().ToList();
        }
        // Null, not an empty list, when nothing matched, so callers must check for null.
        return null;
    }

    /// <summary>
    /// 获取文本中的所有敏感词（只找第一个）
    /// </summary>
    /// <returns></returns>
    public List<string> FindSensitiveWords()
    {
        if (Text == null)
        {
            throw new Exception("未设置检测文本");
        }
        return FindSensitiveWords(Text);
    }

    //敏感词检测，每天第一次进入游戏从服务器拉取一次敏感词，并存在本地的PlayerFrefs中，需要重新获取是，清除PlayerFrefs数据
    public void EveryDayFirst()
    {
        // Only the day of the month is stored, so the fetch runs when that number changes; opening
        // the game on the same day number of the next month, with no launch in between, finds the
        // key equal and skips the fetch.
        if (PlayerPrefs.GetString("dataE") != System.DateTime.Now.Day.ToString())
        {
            PlayerPrefs.SetString("dataE", System.DateTime.Now.Day.ToString());
            StartCoroutine(GetSensitiveWord());
        }
    }
    IEnumerator GetSensitiveWord()
    {
        string lognUrl = "https://words.example/qudao/kuaibao/words.json";
        List<string> allUrls = new List<string>();
        UnityWebRequest request = UnityWebRequest.Get(lognUrl);
        // The coroutine suspends here until the request finishes, so the frame loop is not
        // blocked.
        yield return request.SendWebRequest();
        //拉取失败则清掉日期，下次进入游戏再拉
        if (request.error != null)
        {
            // Clearing the stored day lets the next EveryDayFirst call try again.
            PlayerPrefs.SetString("dataE", "");
            yield break;
        }
        // Reads the JSON body by splitting on commas and colons: the status comes from the first
        // field, a version from the second and the base64 word file from the third, between double
        // quotes. A body of another shape throws inside the coroutine and ends it, while the day
        // key stays set.
        string[] appinfo = request.downloadHandler.text.Split(',');
        if (appinfo[0].Split(':')[1] == "200")
        {
            string word_version = appinfo[1].Split(':')[1];
            // Removing backslashes undoes JSON escaping such as \/ so the base64 text decodes.
            string word_file = appinfo[2].Split(':')[1].Split('"')[1].Replace("\\", "");
            string txt = DecodeBase64("utf-8", word_file);
            // An empty decode leaves the previously cached list in place.
            if (txt.Length > 0)
            {
                PlayerPrefs.SetString("SensitiveWord", txt);
            }
        }
    }

    public string DecodeBase64(string code_type, string code)
    {
        string decode = "";
        // Sits outside the try, so invalid base64 throws FormatException to the caller.
        byte[] bytes = Convert.FromBase64String(code);
        try
        {
            decode = Encoding.GetEncoding(code_type).GetString(bytes);
        }
        catch
        {
            // An unknown encoding name makes this return the base64 input unchanged rather than
            // decoded text.
            decode = code;
        }

        return decode;
    }

    /// <summary>
    /// 该方法会返回敏感词的查询结果和对敏感词文字进行替换后的文本
    /// </summary>
    /// <param name="name"></param>
    /// <returns>替换过的文字</returns>
    public string GetCheckWordResult(string name)
    {
        // Rebuilds the trie on every call from the list cached in PlayerPrefs; spaces are removed
        // and words are separated by '|'. With nothing cached, Words keeps its previous value, and
        // on the first call Init falls back to an empty trie.
        string txt = PlayerPrefs.GetString("SensitiveWord");
        if (txt.Length > 0)
        {
            txt = txt.Replace(" ", "");
            Words = txt.Split('|');
        }
        // Init must follow the Words assignment, since the trie is only built from Words at that
        // moment.
        Init();
        Text = name;
        FindSensitiveWords(name);
        name = SensitiveWordsReplace('*');
        return name;
    }

    /// <summary>
    /// 该方法会对传入的字符串进行敏感词测试，然后返回替换过敏感词的结果，该方法只能给换成*，如需自动替换，则需要付费调用对应的接口
    /// 不调用，只用该方法，则为自建敏感词库来替换的，敏感词较少
    /// </summary>
    /// <param name="content"></param>
    /// <returns>替换结果的文本</returns>
    public string WordsToCheck(string content)
    {
        // Two passes: the remote service masks character ranges, then the local trie pass masks
        // its own words. Any exception, from network or parsing, falls back to the local pass on
        // the unmasked content.
        try {
            string APP_KEY = "YOUR_APP_KEY";
            string appid = "YOUR_APP_ID";
            string ts = GetTimeStamp().ToString();

            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("appid", appid??"");   //appid
            parameters.Add("sign", "");    //sign，取下面的md5()
            parameters.Add("ts", string.Format("{0}", ts));    //ts
                                                                                      //按#字典序的方式#将appid、ts和APP_KEY三个属性用"&"链接得到字符串
            string tmpStr = string.Format("appid={0}&ts={1}", appid, ts) + "&" + APP_KEY;
            //对该链接串进行md5()得到的值即为sign属性的值。
            parameters["sign"] = GetMD5(tmpStr);
            string sign = parameters["sign"];
            //post请求 检测文本是否包含敏感词
            string tmpParams = string.Format("appid={0}&sign={1}&ts={2}", appid, sign, ts);
            // The signature and timestamp go in the query string while the text to check is sent
            // in the form body.
            string url = "https://w.mobayx.com/test/matchService.do?" + tmpParams;
            Dictionary<string, string> parametersx = new Dictionary<string, string>();
            // Escaped here because Post writes form values without encoding them.
            parametersx.Add("toCheck", Uri.EscapeDataString(content??""));        //需要检测文本
            parametersx.Add("level", 1.ToString());     //检测等级，默认为1，范围是1~3
            parametersx.Add("byPinyin", true.ToString());   //是否拼音检测，默认true
            parametersx.Add("simpleMatch", true.ToString());//是否简易匹配，默认为true
            string result = Post(url, parametersx);
            // A response longer than 30 characters that contains '{' is treated as a list of hits;
            // the outer characters are stripped and the rest is split on '}' into one segment per
            // hit.
            if (result.Length > 30 && result.Contains("{"))
            {
                result = result.Substring(0, result.Length - 1);

                result = result.Substring(1);
                result = result.Substring(0, result.Length - 1);
                string[] strSev = result.Split('}');
                string[] arr = null;
                List<int> charIndex = new List<int>();
                foreach (string s in strSev)
                {

                    // Each segment's first quoted text before '{' is read as an inclusive
                    // start:end range, so a segment like ,"3:5":{ masks positions 3, 4 and 5. A
                    // range beyond the content length throws and falls back to the local pass.
                    arr = s.Split('{')[0].Split('"')[1].Split(':');

                    int star = int.Parse(arr[0]);
                    int end = int.Parse(arr[1]);
                    for (int j = star; j <= end; j++)
                    {
                        // Overlapping ranges are deduplicated so each position is masked once.
                        if (!charIndex.Contains(j))
                        {
                            charIndex.Add(j);
                        }

                    }
                }

                char c = '*';
                char[] charArray = content.ToCharArray();
                foreach (int j in charIndex)
                {
                    charArray[j] = c;
                }

                content = new string(charArray);
            }

            // The local pass runs on the already masked text, so hits from both word lists end up
            // as '*'.
            content = GetCheckWordResult(content);

            return content;
        }
        catch (System.Exception e)
        {
            // On failure only the local word list is applied to the original content.
            content = GetCheckWordResult(content);
            return content;
        }
    }

    /// <summary>
    /// 字符串进行md5加密
    /// </summary>
    /// <param name="myString"></param>
    /// <returns></returns>
    public string GetMD5(string myString)
    {
        // Hashes the UTF-8 bytes of the string and returns 32 lowercase hex characters; a null
        // input throws.
        MD5CryptoServiceProvider fromData = new MD5CryptoServiceProvider();
        byte[] targetData = System.Text.Encoding.UTF8.GetBytes(myString);
        byte[] resultHash = fromData.ComputeHash(targetData);
        string byte2String = null;

        for (int i = 0; i < resultHash.Length; i++)
        {
            // "x2" gives two lowercase hex digits per byte, keeping leading zeros, so every byte
            // adds exactly two characters.
            byte2String += resultHash[i].ToString("x2");
        }

        return byte2String;
    }

    /// <summary>
    /// Sends a synchronous form POST and blocks the calling thread until the whole response is
    /// read. A non-success HTTP status makes GetResponse throw WebException to the caller.
    /// </summary>
    public string Post(string url, Dictionary<string, string> dic)
    {
        string result = "";
        HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
        req.Method = "POST";
        req.ContentType = "application/x-www-form-urlencoded";
        StringBuilder builder = new StringBuilder();
        int i = 0;
        // Builds key=value pairs joined by '&' without URL-encoding anything, so callers must
        // escape values that contain '&', '=' or spaces themselves.
        foreach (var item in dic)
        {
            if (i > 0)
                builder.Append("&");
            builder.AppendFormat("{0}={1}", item.Key, item.Value);
            i++;
        }
        byte[] data = Encoding.UTF8.GetBytes(builder.ToString());
        req.ContentLength = data.Length;
        using (Stream reqStream = req.GetRequestStream())
        {
            reqStream.Write(data, 0, data.Length);
            reqStream.Close();
        }
        // The response body is decoded as UTF-8 regardless of the charset the server declares.
        HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
        Stream stream = resp.GetResponseStream();
        //获取响应内容
        using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
        {
            result = reader.ReadToEnd();
        }
        return result;
    }

    /// <summary>
    /// 把对象转成bytes
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="o"></param>
    /// <returns></returns>
    public byte[] ObjectToBytes<T>(object o)
    {
        // The cast to T runs before the try, so an object of the wrong type throws
        // InvalidCastException instead of returning null.
        T t = (T)o;
        System.Runtime.Serialization.IFormatter formatter = new BinaryFormatter();
        MemoryStream stream = new MemoryStream();

        try
        {
            // BinaryFormatter needs T and everything it references to be marked [Serializable];
            // failures return null and are written to the console, not to the Unity log.
            formatter.Serialize(stream, t);
        }
        catch (System.Exception e)
        {
            System.Console.WriteLine("[DataManager]CreatePlayer 序列化" + e.Message);
            return null;
        }
        return stream.ToArray();
    }

    /// <summary>
    /// 把bytes转成对象
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="buffer"></param>
    /// <returns></returns>
    public T BytesToObject<T>(byte[] buffer)
    {
        // Only SerializationException is caught; a null buffer or a payload that is not a T still
        // throws to the caller.
        MemoryStream stream = new MemoryStream(buffer);
        try
        {
            var binFormat = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            stream.Position = 0;
            return (T)binFormat.Deserialize(stream);
        }
        catch (System.Runtime.Serialization.SerializationException e)
        {
            System.Console.WriteLine("[DataMgr]GetPlayerData 反序列化 " + e.Message);
            // default(T) is null for reference types and zero for value types, so a zero can mean
            // failure.
            return default(T);
        }
    }

    /// <summary>
    /// 四舍五入double
    /// </summary>
    /// <param name="val"></param>
    public double MathRound(float val)
    {
        // Midpoints round away from zero: 2.5 gives 3 and -2.5 gives -3, where Math.Round's
        // default would give 2 and -2.
        return Math.Round(val, MidpointRounding.AwayFromZero);
    }

    public Ray2D Ray2d(Transform tran, Vector2 v2)
    {
        // The transform's Vector3 position converts to Vector2, so its z is dropped.
        return new Ray2D(tran.position, v2);
    }

    public bool ObjectIsNull(object ob)
    {
        // Treats a real null and any object whose ToString is "null", "Null", "NULL" or "nil" as
        // null, so text markers from Lua or data files count as empty.
        if(ob == null || ob.ToString() == "null" || ob.ToString() == "Null" || ob.ToString() == "NULL" || ob.ToString() == "nil")
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the BaseManager under the pointer only when no drag or zoom happened; otherwise it
    /// clears both flags and returns null, so lifting the finger after panning or pinching is not
    /// taken as a click.
    /// </summary>
    public BaseManager ClickBase(Camera camera)
    {
        if (camera)
        {
            if (!_IsDrag)
            {
                // Casts a zero-length ray at the pointer's world point, which acts as a point
                // test, against layer 13 only via the 1 << 13 mask.
                RaycastHit2D hit2D = Physics2D.Raycast(camera.ScreenToWorldPoint(Input.mousePosition), Vector2.zero, Mathf.Infinity, 1 << 13);
                if (hit2D && hit2D.collider != null)
                {
                    return hit2D.collider.GetComponent<BaseManager>();
                }
            }
            else
            {
                // Clearing _IsZoom here is also what makes DoubleTouch take a fresh baseline on
                // its next pinch.
                _IsDrag = false;
                _IsZoom = false;
            }
        }
        return null;
    }

    /// <summary>
    /// Distances in screen pixels between the two touches in the current and previous moving
    /// frames.
    /// </summary>
    private float _DoubleTouchCurDis;//双指触摸点间的距离
    private float _DoubleTouchLastDis;//双指触摸点之前的距离
    /// <summary>
    /// Set during a pinch; only ClickBase clears it.
    /// </summary>
    private bool _IsZoom; //是否在缩放中（地图）

    /// <summary>
    /// 双指控制摄像机的缩放
    /// </summary>
    /// <param name="camera"></param>
    /// <param name="speed"></param>
    /// <param name="max"></param>
    /// <param name="min"></param>
    /// <returns></returns>
    public float DoubleTouch(Camera camera, float speed, int max, int min)
    {
        // Returns a new orthographic size but does not apply it; the caller assigns it to the
        // camera. Once the finger distance changes by more than one pixel, the size moves by a
        // fixed speed per frame whatever the pinch amount, and is clamped to [min, max]. Example:
        // size 5, speed 0.5 and fingers spreading 10 px gives 4.5.
        if (Input.touchCount > 1)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Moved || Input.GetTouch(1).phase == TouchPhase.Moved)
            {
                _DoubleTouchCurDis = Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);
                // While _IsZoom is false, initially or after ClickBase clears it, the first moving
                // frame only records a baseline, so moveVal is 0 and nothing changes.
                if (!_IsZoom)
                {
                    _DoubleTouchLastDis = _DoubleTouchCurDis; _IsZoom = true;
                }
                _IsDrag = true; float moveVal = _DoubleTouchCurDis - _DoubleTouchLastDis; _DoubleTouchLastDis = _DoubleTouchCurDis;
                if (Mathf.Abs(moveVal) > 1.0f)
                {
                    // Spreading fingers (moveVal > 0) shrinks the orthographic size, which zooms
                    // in; pinching enlarges it.
                    return Mathf.Clamp(camera.orthographicSize + (moveVal > 0 ? -1 : 1) * speed, min, max);
                }
            }
        }
        return camera.orthographicSize;
    }


    private bool _IsDrag;  //是不是拖拽
    private Vector2 _StartDragPos;//拖拽的起始点
    /// <summary>
    /// 单指控制摄像机的拖拽
    /// </summary>
    /// <param name="camera"></param>
    /// <param name="speed"></param>
    /// <returns></returns>
    public Vector3 SingleMoveTouch(Camera camera, float speed, float maxx, float minx, float maxy, float miny)
    {
        // Returns a new camera position without applying it; with exactly one touch, the camera
        // moves against the finger's movement this frame, scaled by deltaTime and speed, and is
        // clamped to the given bounds. Example: 20 px right, deltaTime 0.02 and speed 5 move x by
        // -2 units.
        if (Input.touchCount == 1)
        {
            //记录下拖拽的起始位置
            if (Input.GetTouch(0).phase == TouchPhase.Began)
            {
                _StartDragPos = Input.GetTouch(0).position;
            }

            if (Input.GetTouch(0).phase == TouchPhase.Moved)
            {
                _IsDrag = true;
                // Setting _IsDrag here is what makes ClickBase ignore the release after a pan.
                float x = camera.transform.position.x - Input.GetTouch(0).deltaPosition.x *Time.deltaTime*speed;
                float y = camera.transform.position.y - Input.GetTouch(0).deltaPosition.y * Time.deltaTime * speed;
                float sx = Mathf.Clamp(x, minx, maxx);
                y = Mathf.Clamp(y, miny, maxy);
                return new Vector3(sx, y, camera.transform.position.z);
            }
        }
        return camera.transform.position;
    }

    public Vector3 WorldToFGUIScreenPoint(Camera camera,Vector3 pos)
    {
        // Converts world to Unity screen coordinates, whose origin is bottom-left, and then to
        // GRoot-local coordinates.
        Vector3 v = camera.WorldToScreenPoint(pos);
        // Flips y to a top-left origin: on a 1080-pixel-high screen, y 100 becomes 980.
        v.y = Screen.height - v.y;
        return GRoot.inst.GlobalToLocal(v);
    }


    /// <summary>
    /// 校验身份证号
    /// </summary>
    /// <param name="idNumber"></param>
    /// <returns></returns>
    public int CheckIDCard(string idNumber)
    {
        // Returns the holder's age in whole years for a valid 18- or 15-character number and -1
        // for any other length or failed check.
        if (idNumber.Length == 18)
        {
            return CheckIDCard18(idNumber);
        }
        else if (idNumber.Length == 15)
        {
            return CheckIDCard15(idNumber);
        }
        else
        {
            return -1;
        }
    }

    /// <summary>
    /// 校验18位
    /// </summary>
    /// <param name="idNumber"></param>
    /// <returns></returns>
    public int CheckIDCard18(string idNumber)
    {
        long n = 0;
        // The first 17 characters must form a number of at least 10^16, so no leading zero, and
        // the full string, with 'x' or 'X' replaced by '0', must also parse.
        if (long.TryParse(idNumber.Remove(17), out n) == false
            || n < Math.Pow(10, 16) || long.TryParse(idNumber.Replace('x', '0').Replace('X', '0'), out n) == false)
        {
            return -1;//数字验证
        }
        // The first two digits must equal one of the two-digit codes in this list; the 'x'
        // separators keep a match from spanning two codes.
        string address = "11x22x35x44x53x12x23x36x45x54x13x31x37x46x61x14x32x41x50x62x15x33x42x51x63x21x34x43x52x64x65x71x81x82x91";
        if (address.IndexOf(idNumber.Remove(2)) == -1)
        {
            return -1;//省份验证
        }
        // Characters 7 to 14 hold YYYYMMDD and become YYYY-MM-DD; inserting at 6 before 4 keeps
        // the second index valid. TryParse then rejects impossible dates such as month 13.
        string birth = idNumber.Substring(6, 8).Insert(6, "-").Insert(4, "-");
        DateTime time = new DateTime();
        if (DateTime.TryParse(birth, out time) == false)
        {
            return -1;//生日验证
        }
        // Check-character table indexed by the weighted-sum remainder, next to the per-digit
        // weights of the first 17 digits.
        string[] arrVarifyCode = ("1,0,x,9,8,7,6,5,4,3,2").Split(',');
        string[] Wi = ("7,9,10,5,8,4,2,1,6,3,7,9,10,5,8,4,2").Split(',');
        char[] Ai = idNumber.Remove(17).ToCharArray();
        int sum = 0;
        for (int i = 0; i < 17; i++)
        {
            sum += int.Parse(Wi[i]) * int.Parse(Ai[i].ToString());
        }
        int y = -1;
        // Remainder of the weighted sum by 11. Example: a sum of 189 gives 189 - 187 = 2, which
        // selects "x" from the table.
        Math.DivRem(sum, 11, out y);
        // The last character is lowercased before the comparison, so both 'x' and 'X' pass.
        if (arrVarifyCode[y] != idNumber.Substring(17, 1).ToLower())
        {
            return -1;//校验码验证
        }
        return GetAge(birth);//符合GB11643-1999标准
    }

    /// <summary>
    /// 校验15位
    /// </summary>
    /// <param name="idNumber"></param>
    /// <returns></returns>
    public int CheckIDCard15(string idNumber)
    {
        long n = 0;
        if (long.TryParse(idNumber, out n) == false || n < Math.Pow(10, 14))
        {
            return -1;//数字验证
        }
        string address = "11x22x35x44x53x12x23x36x45x54x13x31x37x46x61x14x32x41x50x62x15x33x42x51x63x21x34x43x52x64x65x71x81x82x91";
        if (address.IndexOf(idNumber.Remove(2)) == -1)
        {
            return -1;//省份验证
        }
        // Characters 7 to 12 hold YYMMDD; the year is prefixed with "19", and 15-character numbers
        // have no check character to verify.
        string birth = "19" + idNumber.Substring(6, 6).Insert(4, "-").Insert(2, "-");//15位号码的出生年份都是19xx
        DateTime time = new DateTime();
        if (DateTime.TryParse(birth, out time) == false)
        {
            return -1;//生日验证
        }
        return GetAge(birth);
    }

    /// <summary>
    ///根据身份证号获取年龄
    /// </summary>
    /// <param name="birth"></param>
    /// <returns></returns>
    public int GetAge(string birth)
    {
        DateTime dateTime = Convert.ToDateTime(birth);
        DateTime nowDate = DateTime.Now;
        // Counts completed years: the year difference drops by one when this year's birthday has
        // not yet come. Example: a year difference of 30 on the day before the birthday month and
        // day gives 29. A February 29 birthday counts as reached on March 1 in non-leap years.
        int age = nowDate.Year - dateTime.Year;
        //周岁计算
        if (nowDate.Month < dateTime.Month)
        {
            age -= 1;
        }
        else if (nowDate.Month == dateTime.Month)
        {
            if (nowDate.Day < dateTime.Day)
            {
                age -= 1;
            }
        }
        return age;
    }

    string host = "https://yxidcard.market.alicloudapi.com";
    string path = "/idcard";
    string method = "GET";
    /// <summary>
    /// The app code is read again inside CheckIdNum, so a change to Root._AppCode after this
    /// component is created still applies.
    /// </summary>
    string appcode = Root._AppCode;

    /// <summary>
    /// api校验身份证
    /// </summary>
    /// <returns></returns>
    public int CheckIdNum(string name, string idCardNum)
    {
        string querys = "idcard=" + idCardNum + "&realname=" + name;
        string bodys = "";
        string url = host + path;
        var result = "";
        // 501 is returned when there is no response at all or the body is empty.
        int cvres = 501;
        HttpWebRequest httpRequest = null;
        HttpWebResponse httpResponse = null;
        // Refreshed on every call so the Authorization header carries the current app code.
        appcode = Root._AppCode;
        if (0 < querys.Length)
        {
            url = url + "?" + querys;
        }

        if (host.Contains("https://"))
        {
            // Sets the process-wide certificate callback, which then applies to every later HTTPS
            // request made through ServicePointManager; it accepts only certificates with no
            // policy errors.
            ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
            httpRequest = (HttpWebRequest)WebRequest.CreateDefault(new Uri(url));
        }
        else
        {
            httpRequest = (HttpWebRequest)WebRequest.Create(url);
        }
        httpRequest.Method = method;
        httpRequest.Headers.Add("Authorization", "APPCODE " + appcode);
        if (0 < bodys.Length)
        {
            byte[] data = Encoding.UTF8.GetBytes(bodys);

            using (Stream stream = httpRequest.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
        }
        try
        {
            httpResponse = (HttpWebResponse)httpRequest.GetResponse();
        }
        catch (WebException ex)
        {
            // An HTTP error status still carries a response, which is read and parsed the same way
            // as a success; only a missing response returns 501.
            httpResponse = (HttpWebResponse)ex.Response;
            if (httpResponse == null)
            {
                return cvres;
            }
        }

        result = new StreamReader(httpResponse.GetResponseStream(), Encoding.GetEncoding("utf-8")).ReadToEnd();
        if (result.Length > 0)
        {
            // The status is the integer after the first ':' in the first comma-separated field; a
            // non-integer value throws FormatException.
            cvres = int.Parse(result.Split(',')[0].Split(':')[1]);
        }
        else
        {
            cvres = 501;
        }
        return cvres;
    }

    public static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors errors)
    {
        // Accepts a certificate only when the chain and name checks report no errors.
        return errors == System.Net.Security.SslPolicyErrors.None;
    }

    /// <summary>
    /// 将string切割，转成Num
    /// </summary>
    /// <param name="num"></param>
    /// <returns></returns>
    public int StringToNum(string num)
    {
        // Maps the letters a r y n k h s e p c to the digits 0 to 9, skips every other character,
        // then parses the digits. Example: "ry" gives 12, "xyz" gives 2 and a string with none of
        // the letters gives 0.
        char[] array = num.ToArray();
        string newNum = "";

        for (int i = 0; i < array.Length; i++)
        {
            switch (array[i])
            {
                case 'a':
                    // Appending an int to a string appends its decimal text, here "0".
                    newNum += 0;
                    break;
                case 'r':
                    newNum += 1;
                    break;
                case 'y':
                    newNum += 2;
                    break;
                case 'n':
                    newNum += 3;
                    break;
                case 'k':
                    newNum += 4;
                    break;
                case 'h':
                    newNum += 5;
                    break;
                case 's':
                    newNum += 6;
                    break;
                case 'e':
                    newNum += 7;
                    break;
                case 'p':
                    newNum += 8;
                    break;
                case 'c':
                    newNum += 9;
                    break;

            }
        }
        // More than ten digits or a value above int.MaxValue makes int.Parse throw
        // OverflowException.
        if (newNum.Length > 0)
        {
            return int.Parse(newNum);
        }
        return 0;
    }

    /// <summary>
    /// 把num转成string
    /// </summary>
    /// <param name="num"></param>
    /// <returns></returns>
    public string NumToString(int num)
    {
        // Inverse mapping of StringToNum: 12 gives "ry". A minus sign has no case and is dropped,
        // so -12 also gives "ry", and leading 'a's are lost on a round trip: "ar" becomes 1 and
        // then "r".
        char[] array = num.ToString().ToArray();
        string newNum = "";

        for (int i = 0; i < array.Length; i++)
        {
            switch (array[i])
            {
                case '0':
                    newNum += "a";
                    break;
                case '1':
                    newNum += "r";
                    break;
                case '2':
                    newNum += "y";
                    break;
                case '3':
                    newNum += "n";
                    break;
                case '4':
                    newNum += "k";
                    break;
                case '5':
                    newNum += "h";
                    break;
                case '6':
                    newNum += "s";
                    break;
                case '7':
                    newNum += "e";
                    break;
                case '8':
                    newNum += "p";
                    break;
                case '9':
                    newNum += "c";
                    break;

            }
        }
        return newNum;
        
    }

    /// <summary>
    /// 聊天
    /// </summary>
    public List<ChatInfo> _ChatInfoList = new List<ChatInfo>();

    /// <summary>
    /// 创建ChatInfoList
    /// </summary>
    /// <returns></returns>
    public List<ChatInfo> CreateChatInfoList()
    {
        // The renderer reads only _ChatInfoList, so a list built here and filled with
        // AddChatInfoList must be assigned to that field before SetVirtualListChat.
        return new List<ChatInfo>();
    }

    public void AddChatInfoList(List<ChatInfo> infolist, int tp, string id, string nickname, string msg, string head, string t, int isplayer, string titlename,string titleicon)
    {
        ChatInfo info = new ChatInfo();
        info.Set(tp, id, nickname, msg, head, t, isplayer, titlename, titleicon);
        infolist.Add(info);
    }

    public void SetVirtualListChat(GList list)
    {
        // The renderer is set before numItems because assigning numItems makes the list draw its
        // items with whatever renderer is set at that moment.
        list.itemRenderer = OnRendererListItemChat;
        list.numItems = _ChatInfoList == null ? 0 : _ChatInfoList.Count;
    }

    void OnRendererListItemChat(int index, GObject obj)
    {
        // Stores the row index on the item and writes it to obj.data at the end, so click handlers
        // can get the row's ChatInfo back from the clicked object.
        ChatInfo info = _ChatInfoList[index];
        info.listindex = index;
        GLabel btn = obj.asLabel;

        //是否是玩家
        btn.GetController("IsPlayer").selectedIndex = info.isplayer;

        // tp picks the controller page as tp - 1, so tp 1 is text and tp 2 is a face image; tp
        // must be at least 1.
        btn.GetController("Type").selectedIndex = info.tp-1;
        if (info.tp  == 1)
        {
            btn.title = info.msg;
            btn.GetChild("T_" + info.isplayer).text = info.msg;
        }
        else if(info.tp == 2)
        {
            GLoader faceicon = btn.GetChild("Face").asLoader;
            // Three empty lines give the bubble's text area height while the face loader shows the
            // image.
            btn.title = "\n\n\n";
            if(info.msg.StartsWith("ui://"))
            {
                faceicon.icon = info.msg;
            }
            else
            {
                faceicon.abName = info.msg;
                faceicon.url = info.msg;
            }
           
        }

        btn.GetChild("time").text = info.sendtime;
        btn.GetChild("nickname").text = info.nickname;

        //外框
        GLabel headicon = btn.GetChild("HeadIcon").asLabel;
        // The avatar follows the same rule: package URLs go to the label's icon and other values
        // go to its inner "icon" loader.
        if (info.headicon.StartsWith("ui://"))
        {
            headicon.icon = info.headicon;
        }
        else
        {
            headicon.GetChild("icon").asLoader.abName = info.headicon;
            headicon.GetChild("icon").asLoader.url = info.headicon;
        }

        GLabel pic = btn.GetChild("PlayerTitle").asLabel;
        pic.icon = info.titleicon;
        pic.title = info.titlename;

        // Attaching the info object lets click handlers read the row data without indexing the
        // list again.
        obj.data = info;
    }


    /// <summary>
    /// 表情
    /// </summary>
    public List<FaceInfo> _FaceInfoList = new List<FaceInfo>();
    public List<FaceInfo> CreateFaceInfoList()
    {
        return new List<FaceInfo>();
    }

    public void AddFaceInfoList(List<FaceInfo> infolist, int id,string icon,string iconname)
    {
        FaceInfo info = new FaceInfo();
        info.Set(id, icon, iconname);
        infolist.Add(info);
    }


    public void SetVirtualListFace(GList list)
    {
        list.itemRenderer = OnRendererListItemFace;
        list.numItems = _FaceInfoList == null ? 0 : _FaceInfoList.Count;
    }

    void OnRendererListItemFace(int index, GObject obj)
    {
        // Rows come from _FaceInfoList by index, so it must be assigned before SetVirtualListFace
        // sets numItems.
        FaceInfo info = _FaceInfoList[index];
        info.listindex = index;
        GButton btn = obj.asButton;
        btn.icon = info.icon;
        btn.title = info.iconname;
        obj.data = info;
    }

    /// <summary>
    /// 对话
    /// </summary>
    public List<TalkHistoryInfo> _TalkHistoryInfoList = new List<TalkHistoryInfo>();
    public List<TalkHistoryInfo> CreateTalkHistoryInfoList()
    {
        return new List<TalkHistoryInfo>();
    }

    public void AddTalkHistoryInfoList(List<TalkHistoryInfo> infolist, string s1, string s2,int con1,string icon)
    {
        // Each call appends a new entry and never replaces an existing one.
        TalkHistoryInfo info = new TalkHistoryInfo();
        info.Set(s1, s2, con1, icon);
        infolist.Add(info);
    }


    public void SetVirtualListTalkHistory(GList list)
    {
        list.itemRenderer = OnRendererListItemTalkHistory;
        list.numItems = _TalkHistoryInfoList == null ? 0 : _TalkHistoryInfoList.Count;
    }

    public void OnRendererListItemTalkHistory(int index, GObject obj)
    {
        GLabel btn = obj.asLabel;
        // Reads from _TalkHistoryInfoList, so that field must hold the filled list.
        TalkHistoryInfo info = _TalkHistoryInfoList[index];
        info.listindex = index;
        btn.title = info.tit;
        btn.GetChild("title1").text = info.txt;
      
        // windowtp is used directly as the "Type" controller page and must be within its page
        // count.
        btn.GetController("Type").selectedIndex = info.windowtp;

        if(btn.GetChild("icon") != null)
        {
            if (info.icon.StartsWith("ui://"))
            {
                btn.icon = info.icon;
            }
            else
            {
                btn.GetChild("icon").asLoader.abName = info.icon;
                btn.GetChild("icon").asLoader.url = info.icon;
            }
        }
       

        obj.data = info;
    }

    /// <summary>
    /// 故事
    /// </summary>
    public List<StoryInfo> _StoryInfoList = new List<StoryInfo>();

    public List<StoryInfo> CreateStoryInfoList()
    {
        return new List<StoryInfo>();
    }

    public void AddStoryInfoList(List<StoryInfo> infolist, int index, string na, string authorname, int rank)
    {
        StoryInfo info = new StoryInfo();
        info.Set(index, na, authorname, rank);
        infolist.Add(info);
    }


    public void SetVirtualListStoryList(GList list)
    {
        list.itemRenderer = OnRendererListItemStoryList;
        list.numItems = _StoryInfoList == null ? 0 : _StoryInfoList.Count;
    }

    public void OnRendererListItemStoryList(int index, GObject obj)
    {
        GButton btn = obj.asButton;
        // Rank is shown as plain text in the "Hot" child.
        StoryInfo info = _StoryInfoList[index];
        info.listindex = index;
        btn.title = info.name;
        btn.GetChild("By").text = info.authorname;
        btn.GetChild("Hot").text = info.rank.ToString();
        btn.data = info;
    }

    /// <summary>
    /// 技能
    /// </summary>
    public List<SkillInfo> _SkillInfoList = new List<SkillInfo>();

    public List<SkillInfo> CreateSkillInfoList()
    {
        return new List<SkillInfo>();
    }

    public void AddSkillInfoList(List<SkillInfo> infolist,int id, string name,string txt,string icon, string rank)
    {
        SkillInfo info = new SkillInfo();
        info.Set(id, name, txt, icon,rank);
        infolist.Add(info);
    }

    public void SetVirtualListSkill(GList list)
    {
        list.itemRenderer = OnRendererListItemSkill;
        list.numItems = _SkillInfoList == null ? 0 : _SkillInfoList.Count;
    }

    void OnRendererListItemSkill(int index, GObject obj)
    {
        SkillInfo info = _SkillInfoList[index];
        info.listindex = index;
        GButton btn = obj.asButton;

        // Set stores the name parameter in txt1 and the description in txt2, so the description
        // goes to the title and the name to the "Name" child.
        btn.title = info.txt2;
        btn.GetChild("Name").text = info.txt1;

        GLoader icon = btn.GetChild("icon").asLoader;

        if (info.icon.StartsWith("ui://"))
        {
            icon.icon = info.icon;
        }
        else
        {
            icon.abName = info.icon;
            icon.url = info.icon;
        }

        // rankicon is the rank argument from AddSkillInfoList, used here as an icon URL.
        btn.GetChild("Rank").asLabel.icon = info.rankicon;

        obj.data = info;
    }

    /// <summary>
    /// 皮肤
    /// </summary>
    public List<SkinInfo> _SkinInfoList = new List<SkinInfo>();

    public List<SkinInfo> CreateSkinInfoList()
    {
        return new List<SkinInfo>();
    }

    public void AddSkinInfoList(List<SkinInfo> infolist, int id,string other,string icon,string name,int price,int state)
    {
        SkinInfo info = new SkinInfo();
        info.Set(id, other, icon, name, price, state);
       
        infolist.Add(info);
    }

    public void SetVirtualListSkin(GList list)
    {
        list.itemRenderer = OnRendererListItemSkin;
        list.numItems = _SkinInfoList == null ? 0 : _SkinInfoList.Count;
    }

    void OnRendererListItemSkin(int index, GObject obj)
    {
        SkinInfo info = _SkinInfoList[index];
        info.listindex = index;
        GButton btn = obj.asButton;
        // Same icon rule as the other lists: package URLs go to icon, other values to abName and
        // url.
        GLoader icon = btn.GetChild("icon").asLoader;

        if (info.icon.StartsWith("ui://"))
        {
            icon.icon = info.icon;
        }
        else
        {
            icon.abName = info.icon;
            icon.url = info.icon;
        }
      
        btn.title = info.name;
        btn.GetChild("Price").text = info.price.ToString();
        // state is used directly as the "State" controller page.
        btn.GetController("State").selectedIndex = info.state;
        obj.data = info;
    }


    /// <summary>
    /// One node of the word trie, holding one character.
    /// </summary>
    public class ItemTree
    {
        public char Item { get; set; }
        /// <summary>
        /// True when the path from the first character down to this node spells a whole word; inner
        /// nodes can be ends too.
        /// </summary>
        public bool IsEnd { get; set; }
        /// <summary>
        /// Null for a leaf; WordsCheck treats a null child list as the end of a word.
        /// </summary>
        public List<ItemTree> Child { get; set; }
    }

    /// <summary>
    /// 包 UI
    /// </summary>
    public class FGUIInfo
    {
        /// <summary>
        /// RendererInfo reads these fields: _Con1 drives ShowType, _Con2 ShowPrice, _Url the icon,
        /// _Txt the title and level text, _Url2 the LV loader, _Txt2 the Fives loader's URL, and
        /// _Txt3 and _Url3 the name and price.
        /// </summary>
        public int _Con1, _Con2;
        public string _Url, _Txt, _Url2, _Txt2,_Txt3,_Url3;
        public int _IsSuit;
        public int _Star;
        public int _Red;
        public int _IsEquip;//是否已装备

        /// <summary>
        /// Resets _IsEquip and _Red to 0; AddFGUIInfoList sets the red state right after, and
        /// AddFGUIInfoListExtra updates equip and suit later.
        /// </summary>
        public void Set(int con1, int con2, string url, string txt, string url2, string txt2,string txt3,string url3, int issuit,int star)
        {
            _Con1 = con1;
            _Con2 = con2;
            _Url = url;
            _Txt = txt;
            _Url2 = url2;
            _Txt2 = txt2;
            _Txt3 = txt3;
            _Url3 = url3;
            _IsSuit = issuit;
            // Equip state is not a parameter here, so it starts at 0 until AddFGUIInfoListExtra
            // changes it.
            _IsEquip = 0;
            _Star = star;
            _Red = 0;
        }

        public void SetRed(int red)
        {
            _Red = red;
        }

    }

    /// <summary>
    /// 邮箱 UI
    /// </summary>
    public class MailInfo
    {
        public string _MailTitle;
        public string _MailGetTime;
        public int _IsRead;
        public int _IsAward;
        
        public void Set(string mailtitle, string mailgettime, int isRead,int isAawrd)
        {
            _MailTitle = mailtitle;
            _MailGetTime = mailgettime;
            _IsRead = isRead;
            _IsAward = isAawrd;
        }

    }



    /// <summary>
    /// 战斗 UI
    /// </summary>
    public class BattleInfo
    {
        public bool _IsPlayer;
        public string _Msg;
        /// <summary>
        /// Exactly three HP values, rendered as the variables t1 to t3 of the "Cao" text.
        /// </summary>
        public int[] _Hp = new int[3];

        public void Set(bool isPlayer, string msg,int hp1,int hp2,int hp3)
        {
            _IsPlayer = isPlayer;
            _Msg = msg;
            _Hp[0] = hp1;
            _Hp[1] = hp2;
            _Hp[2] = hp3;
        }
    }

    /// <summary>
    /// 战斗通行证
    /// </summary>
    public class BattlePassInfo
    {
        public int _Back;
        public int _Id;
        public int _State;
        public int _UnLock; //解锁等级

        public void Set(int id,int state,int back,int unlock)
        {
            _Back = back;
            _Id = id;
            _State = state;
            _UnLock = unlock;
        }
    }

    /// <summary>
    /// 角色列表头像
    /// </summary>
    public class RoleIconInfo
    {
        public int listindex;
        public int id;
        public bool unlock;
        public string unlocktxt; //解锁条件

        /// <summary>
        /// Used as the "Grey" controller page when the role icon template has that controller.
        /// </summary>
        public int conidex;
        public string other;

        public void Set(int id, bool unlock ,string unlocktxt,int index,string other)
        {
            this.id = id;
            this.unlock = unlock;
            this.unlocktxt = unlocktxt;
            this.conidex = index;
            this.other = other;
        }
    }

    public class ChatInfo
    {
        public int listindex;
        public string playerid; //玩家ID
        public string nickname; //昵称
        public string headicon; //头像icon
        public string sendtime; //发送时间
        /// <summary>
        /// 0 or 1, used both as the "IsPlayer" controller page and as the suffix of the "T_" text
        /// child.
        /// </summary>
        public int isplayer; //是否玩家自己
        public string msg; //消息
        /// <summary>
        /// 1 is a text message and 2 a face image; the renderer uses tp - 1 as the controller page.
        /// </summary>
        public int tp; //消息类型 文字
        public string titlename; //称号名字
        public string titleicon; //称号图片
       

        public void Set(int tp, string id, string nickname, string msg, 
            string head,string t, int isplayer,string titlename, string titleicon)
        {
            this.tp = tp;
            playerid = id;
            this.nickname = nickname;
            this.msg = msg;
            headicon = head;
            sendtime = t;
            this.isplayer = isplayer;
            this.titlename = titlename;
            this.titleicon = titleicon;
        }
    }

    /// <summary>
    /// 表情
    /// </summary>
    public class FaceInfo
    {
        public int listindex;
        public int id;
        public string icon;
        public string iconname;

        public void Set(int id, string icon,string iconname)
        {
            this.id = id;
            this.icon = icon;
            this.iconname = iconname;
        }
    }

    /// <summary>
    /// 对话
    /// </summary>
    public class TalkHistoryInfo
    {
        public int listindex;
        public string tit;
        public string txt;
        public string icon;
        public int windowtp;
        public void Set(string na, string txt,int con1,string icon)
        {
            tit = na;
            this.txt = txt;
            windowtp = con1;
            this.icon = icon;
        }
    }

    /// <summary>
    /// 故事
    /// </summary>
    public class StoryInfo
    {
        public int listindex;
        public int index;
        public string name;
        public string authorname;
        public int rank;
        public void Set(int index,string na, string authorname, int rank)
        {
            this.index = index;
            name = na;
            this.authorname = authorname;
            this.rank = rank;
        }
    }

    public class SkillInfo
    {
        public int listindex;
        public int id;
        public string txt1;
        public string txt2;
        public string icon;
        public string rankicon;
        public void Set(int id, string name, string txt, string icon,string rank)
        {
            this.id = id;
            txt1 = name;
            txt2 = txt;
            this.icon = icon;
            rankicon = rank;
        }
    }

    /// <summary>
    /// 皮肤
    /// </summary>
    public class SkinInfo
    {
        public int listindex;
        public int id;
        public string icon;
        public string name;
        public int price;
        public int state;
        public string other;
        public void Set(int id,string other, string icon, string name, int price, int state)
        {
            this.id = id;
            this.other = other;
            this.icon = icon;
            this.name = name;
            this.price = price;
            this.state = state;
        }
    }

    /// <summary>
    /// 包
    /// </summary>
    public List<FGUIInfo> _VirList = new List<FGUIInfo>();

    /// <summary>
    /// 通行证
    /// </summary>
    public List<FGUIInfo> _VirList2 = new List<FGUIInfo>();

    /// <summary>
    /// 武器，未激光
    /// </summary>
    public List<FGUIInfo> _VirList3 = new List<FGUIInfo>();

    /// <summary>
    /// 装备的列表
    /// </summary>
    public List<FGUIInfo> _VirList4 = new List<FGUIInfo>();

    /// <summary>
    /// 邮箱
    /// </summary>
    public List<MailInfo> _MailList = new List<MailInfo>();

    /// <summary>
    /// 战斗
    /// </summary>
    public List<BattleInfo> _BattleList = new List<BattleInfo>();
    
    /// <summary>
    /// 战斗通行证
    /// </summary>
    public List<BattlePassInfo> _BattlePassList = new List<BattlePassInfo>();

    /// <summary>
    /// 角色列表头像
    /// </summary>
    public List<RoleIconInfo> _RoleIconList = new List<RoleIconInfo>();

    /// <summary>
    /// Returns an empty list; callers fill it with AddFGUIInfoList and assign it to one of the
    /// _VirList fields for the renderers to see it.
    /// </summary>
    public List<FGUIInfo> CreateFGUIInfo()
    {
        return new List<FGUIInfo>();
    }

    public List<MailInfo> CreateMailInfo()
    {
        return new List<MailInfo>();
    }

    public List<BattleInfo> CreateBattleInfo()
    {
        return new List<BattleInfo>();
    }

    public List<BattlePassInfo> CreateBattlePassInfo()
    {
        return new List<BattlePassInfo>();
    }

    public List<RoleIconInfo> CreateRoleIconInfo()
    {
        return new List<RoleIconInfo>();
    }

    public void AddFGUIInfoList(List<FGUIInfo> infoList, int con1, int con2, string url, string txt, string url2, string txt2,string txt3,string url3, int issuit,int star, int red)
    {
        FGUIInfo info = new FGUIInfo();
        info.Set(con1, con2, url, txt, url2, txt2, txt3, url3, issuit, star);
        info.SetRed(red);
        infoList.Add(info);
    }

    /// <summary>
    /// Changes the existing entry at index in place; an out-of-range index throws and a null entry
    /// is skipped.
    /// </summary>
    public void AddFGUIInfoListExtra(List<FGUIInfo> infoList,int index, int isequ ,int issuit)
    {
        FGUIInfo info = infoList[index];
        if(info != null)
        {
            info._IsEquip = isequ;
            info._IsSuit = issuit;
        }
     
    }

    public void AddMailInfoList(List<MailInfo> infoList, string mailtitle, string mailgettime, int isRead, int isAawrd)
    {
        MailInfo info = new MailInfo();
        info.Set(mailtitle, mailgettime, isRead, isAawrd);
        infoList.Add(info);
    }

    public void AddBattleInfoList(List<BattleInfo> infoList, bool isPlayer,string msg,int hp1,int hp2,int hp3)
    {
        BattleInfo info = new BattleInfo();
        info.Set(isPlayer, msg,hp1,hp2,hp3);
        infoList.Add(info);
    }

    public void AddBattlePassInfoList(List<BattlePassInfo> infolist, int id, int state, int back, int unlock)
    {
        BattlePassInfo info = new BattlePassInfo();
        info.Set(id, state, back, unlock);
        infolist.Add(info);
    }

    public void AddRoleIconInfoList(List<RoleIconInfo> infolist, int id, bool unlock, string unlocktxt, int index, string other)
    {
        RoleIconInfo info = new RoleIconInfo();
        info.Set(id, unlock, unlocktxt, index, other);
        infolist.Add(info);
    }
    /// <summary>
    /// Picks the renderer and source list by tp: 2 uses _VirList2, 3 _VirList3, 4 mail, 5 battle, 6
    /// battle pass, 7 role icons, and any other value _VirList.
    /// </summary>
    public void SetVirtualList(GList list, int tp)
    {

        // numItems comes from the primary list only, while mail rows also read _VirList4, battle
        // pass rows _VirList and _VirList2, and role icon rows _VirList at the same index, so
        // those lists must be at least as long.
        switch (tp)
        {
            case 2://通行证
                list.itemRenderer = OnRendererDefaultItem2;
                list.numItems = _VirList2 == null ? 0 : _VirList2.Count;
                break;
            case 3://装备的武器
                list.itemRenderer = OnRendererDefaultItem3;
                list.numItems = _VirList3 == null ? 0 : _VirList3.Count;
                break;

            case 4://邮箱
                list.itemRenderer = OnRendererMailListItem;
                list.numItems = _MailList == null ? 0 : _MailList.Count;
                break;

            case 5://战斗
                list.itemRenderer = OnRendererBattleInfo;
                list.numItems = _BattleList == null ? 0 : _BattleList.Count;
                break;

            case 6://战斗通行证
                list.itemRenderer = OnRendererBattlePasssInfo;
                list.numItems = _BattlePassList == null ? 0 : _BattlePassList.Count;
                break;

            case 7://角色列表头像
                list.itemRenderer = OnRendererRoleIcon;
                list.numItems = _RoleIconList == null ? 0 : _RoleIconList.Count;
                break;

            default:
                list.itemRenderer = OnRendererDefaultItem;
                list.numItems = _VirList == null ? 0 : _VirList.Count;
                break;
        }
    }

    /// <summary>
    /// Renders _VirList[index] into the item, or into its nested "Icon" button when the template
    /// has one, and attaches the same FGUIInfo as data.
    /// </summary>
    public void OnRendererDefaultItem(int index, GObject obj)
    {
        GButton btn = obj.asButton;

        // A template can wrap the real icon button in an outer component; going one level down
        // lets both layouts share RendererInfo.
        if (btn.GetChild("Icon") != null)
        {
            btn = btn.GetChild("Icon").asButton;
        }

        RendererInfo(btn, _VirList[index]);
        obj.data = _VirList[index];
    }

    public void OnRendererDefaultItem2(int index, GObject obj)
    {
        // Templates for lists 2 and 3 must have a top-level "Icon" child; a second "Icon" inside
        // it is optional.
        GButton btn = obj.asCom.GetChild("Icon").asButton;

        if (btn.GetChild("Icon") != null)
        {
            btn = btn.GetChild("Icon").asButton;
        }

        RendererInfo(btn, _VirList2[index]);
        obj.data = _VirList2[index];
    }

    public void OnRendererDefaultItem3(int index, GObject obj)
    {
        GButton btn = obj.asCom.GetChild("Icon").asButton;

        if (btn.GetChild("Icon") != null)
        {
            btn = btn.GetChild("Icon").asButton;
        }

        RendererInfo(btn, _VirList3[index]);
        obj.data = _VirList3[index];
    }

    public void OnRendererMailListItem(int index, GObject obj)
    {
        // Mail rows take their text from _MailList and their attachment icon from _VirList4 at the
        // same index, so both lists stay in step.
        GButton btn = obj.asButton;
        btn.title = _MailList[index]._MailTitle;
        btn.GetChild("GetTime").text = _MailList[index]._MailGetTime;
        btn.GetController("Read").selectedIndex = _MailList[index]._IsRead;
        btn.GetController("Award").selectedIndex = _MailList[index]._IsAward;

        GButton icon = btn.GetChild("Icon").asButton;
        // The attachment icon uses the same FGUIInfo layout as the other lists.
        RendererInfo(icon, _VirList4[index]);
        obj.data = _MailList[index];
    }

    /// <summary>
    /// Fills one item button from an FGUIInfo. The price block is optional, but the "BaseIcon"
    /// child with its ShowType, Suit, Star and Red controllers and its icon, LV and Fives children
    /// must exist, or a NullReferenceException is thrown.
    /// </summary>
    public void RendererInfo(GButton btn, FGUIInfo info)
    {
        // Name, price and level are written only in templates that have a "ShowPrice" controller,
        // and each child is checked before use.
        if (btn.GetController("ShowPrice") != null)
        {
            btn.GetController("ShowPrice").selectedIndex = info._Con2;
            if (btn.GetChild("Name") != null)
            {
                btn.GetChild("Name").text = info._Txt3;
            }

            if (btn.GetChild("Price") != null)
            {
                btn.GetChild("Price").asLabel.icon = info._Url3;
                btn.GetChild("Price").asLabel.title = info._Txt3;
            }

            if (btn.GetChild("Lv") != null)
            {
                btn.GetChild("Lv").text = info._Txt;
            }
        }
        // From here on btn is the inner base icon; the outer button is no longer touched.
        btn = btn.GetChild("BaseIcon").asButton;
        btn.GetController("ShowType").selectedIndex = info._Con1;
        btn.GetController("Suit").selectedIndex = info._IsSuit;
        btn.GetController("Star").selectedIndex = info._Star;
        btn.GetController("Red").selectedIndex = info._Red;
        // Package URLs go to the button's icon; any other value goes to the inner loader as both
        // abName and url.
        if(info._Url.StartsWith("ui://"))
        {
            btn.icon = info._Url;
        }
        else
        {
            btn.GetChild("icon").asLoader.abName = info._Url;
            btn.GetChild("icon").asLoader.url = info._Url;
        }
       
        btn.title = info._Txt;
        
        // The LV and Fives loaders take their URLs from _Url2 and _Txt2.
        btn.GetChild("LV").asLoader.url = info._Url2;
        btn.GetChild("Fives").asLoader.url = info._Txt2;
    }

    public void OnRendererBattleInfo(int index, GObject obj)
    {
        GComponent btn = obj.asCom;
        BattleInfo info = _BattleList[index];
        int isplayertp = 0;
        // Writes each HP as template variable t1 to t3 of the "Cao" text; any nonzero HP marks the
        // row as showing numbers. Example: HP {0, 5, 0} sets isplayertp to 1.
        for(int i = 0; i < info._Hp.Length;i++)
        {
            btn.GetChild("Cao").asTextField.SetVar("t" + (i + 1), info._Hp[i] + "").FlushVars();
            // The flag only ever goes from 0 to 1, so one nonzero value is enough.
            if (info._Hp[i] != 0) isplayertp = 1;
        }

        btn.GetController("ShowCao").selectedIndex = isplayertp;
        // A player message selects page 0 and any other message page 1.
        btn.GetController("ShowIsPlayer").selectedIndex = info._IsPlayer ? 0 : 1;
        string str = info._Msg;
        btn.GetChild("title").asTextField.text = str;
        // When the HP line is shown, two newlines are appended to the text in title1 and title2
        // only; title keeps the plain message.
        if (isplayertp == 1) str += "\n\n";
        btn.GetChild("title1").asTextField.text = str;
        btn.GetChild("title2").asTextField.text = str;
    }

    public void OnRendererBattlePasssInfo(int index, GObject obj)
    {
        GComponent btn = obj.asCom;
        // Row data is the BattlePassInfo, and its four values are used directly as the title and
        // controller pages.
        BattlePassInfo info = _BattlePassList[index];
       
        btn.GetChild("title").text = info._Id.ToString();
        btn.GetController("State").selectedIndex = info._State;
        btn.GetController("Back").selectedIndex = info._Back;
        btn.GetController("UnLock").selectedIndex = info._UnLock;

      

        GButton btn1 = obj.asCom.GetChild("Icon1").asButton;
        GButton btn2 = obj.asCom.GetChild("Icon2").asButton;

        if (btn1.GetChild("Icon") != null)
        {
            btn1 = btn1.GetChild("Icon").asButton;
        }

        if (btn2.GetChild("Icon") != null)
        {
            btn2 = btn2.GetChild("Icon").asButton;
        }

        // Row i shows _VirList[i] in Icon1 and _VirList2[i] in Icon2, so both lists must reach at
        // least as far as _BattlePassList.
        RendererInfo(btn1, _VirList[index]);
        RendererInfo(btn2, _VirList2[index]);
        obj.data = info;
    }

    public void OnRendererRoleIcon(int index, GObject obj)
    {
        GButton btn = obj.asButton;
        RoleIconInfo info = _RoleIconList[index];
        info.listindex = index;

        // The outer button's "Grey" controller is set first; if the nested icon has no such
        // controller, its grayed state shows whether the role is locked.
        if(btn.GetController("Grey") != null)
        {
            btn.GetController("Grey").selectedIndex = info.conidex;
        }

        if (btn.GetChild("Icon") != null)
        {
            btn = btn.GetChild("Icon").asButton;
        }
       
        // Checked after the swap to the nested button, so a template with "Grey" only on the outer
        // level also grays the inner icon.
        if(btn.GetController("Grey") == null)
        {
            btn.grayed = !info.unlock;
        }

        RendererInfo(btn, _VirList[index]);
        obj.data = info;
    }


    /// <summary>
    /// format.类型:a,号码:b,titleName:xxx
    /// </summary>
    /// <param name="info"></param>
    public Dictionary<string,string> FormatVirtualString(string info)
    {
        // Splits on ',' and then ':' into key/value pairs. The loop stops one segment early, so
        // input is expected to end with a comma: "a:1,b:2," gives {a:1, b:2}, while "a:1,b:2"
        // drops b.
        Dictionary<string, string> dic = new Dictionary<string, string>();
        string[] strr = SplitString(info, ",");
        // A segment without ':' throws IndexOutOfRangeException, and text after a second ':' is
        // not part of the value.
        for (int i = 0; i < strr.Length-1; i++)
        {
            
                string[] strInfo = SplitString(strr[i], ":");
                // Dictionary.Add throws ArgumentException when a key repeats.
                dic.Add(strInfo[0], strInfo[1]);
            
        }
        return dic;
    }

    /// <summary>
    /// 设置FGUI长按
    /// </summary>
    /// <param name="obg"></param>
    public LongPressGesture SetLongPressGesture(GObject obg)
    {
        // Each call creates a new gesture bound to the object; callers keep the returned instance
        // to subscribe to its events. The three methods below follow the same pattern.
        return new LongPressGesture(obg);
    }

    /// <summary>
    /// 设置fgui滑动手势
    /// </summary>
    /// <param name="obg"></param>
    /// <returns></returns>
    public SwipeGesture SetSwipeGesture(GObject obg)
    {
        return new SwipeGesture(obg);
    }

    /// <summary>
    /// 捏合手势
    /// </summary>
    /// <param name="obg"></param>
    /// <returns></returns>
    public PinchGesture SetPinchGesture(GObject obg)
    {
        return new PinchGesture(obg);
    }

    /// <summary>
    /// 旋转手势
    /// </summary>
    /// <param name="obg"></param>
    /// <returns></returns>
    public RotationGesture SetRotationGesture(GObject obg)
    {
        return new RotationGesture(obg);
    }

    /// <summary>
    /// 读取Streaming下的不同平台读取方式
    /// </summary>
    public WWW StreamingAssetsLoad(string path)
    {
        //path 表示文件名
        string url = "";
        if (Application.platform == RuntimePlatform.Android)
        {
            // Forward slashes are used because the result is a URL, not a file path.
            url = Application.streamingAssetsPath + "/" + path;
        }
        else
        {
            url = "file:///" + Application.streamingAssetsPath + "/" + path;
        }

        // The load finishes in the busy-wait below, so this method blocks the calling thread until
        // the file is read.
        WWW www = new WWW(url);

        while (!www.isDone) ;  //看是不是加载完成

        // Errors are logged with the URL and return null, so callers must check for null.
        if (www.error != null)
        {
            Debug.LogError("error while reading files : " + url);
            return null;
        }
        return www;
    }

    public Vector3 ClickToWorld(Camera camera, Vector3 mousePosition)
    {
        // The z value is the distance from the camera; with an orthographic camera only x and y
        // affect the result.
        return camera.ScreenToWorldPoint(new Vector3(mousePosition.x, mousePosition.y, mousePosition.z));
    }

    /// <summary>
    /// 转向的角度
    /// </summary>
    /// <param name="tran"></param>
    /// <param name="target"></param>
    /// <returns></returns>
    public float AutoOrientation(Vector2 tran, Vector2 target)
    {
        // Returns the signed angle from straight up to the direction toward target,
        // counter-clockwise positive: a direction of (1, 1) gives -45 and (-1, 1) gives 45. An
        // exactly horizontal direction returns 0.
        float mAngle = 0;
        // target is divided by GRoot's scale while tran is used as given, so tran must already be
        // unscaled.
        target.x = target.x / GRoot.inst.scale.x;
        target.y = target.y / GRoot.inst.scale.y;
        var mTargetDir = target - tran;
        // The sign of x times y, combined with which half-plane y falls in, turns the unsigned
        // Vector2.Angle into a signed one: (1, -1) gives 135 * -1 = -135.
        float mYMultiplierForAngleCalc = Mathf.Sign(mTargetDir.normalized.x * mTargetDir.normalized.y);
        if (mTargetDir.normalized.y < 0)
        {
            mAngle = Vector2.Angle(mTargetDir.normalized, Vector2.up) * mYMultiplierForAngleCalc;
        }
        else if (mTargetDir.normalized.y > 0)
        {
            mAngle = Vector2.Angle(mTargetDir.normalized, Vector2.up) * -mYMultiplierForAngleCalc;
        }

        return mAngle;
    }

    public float RandomFloat(float min, float max)
    {
        // With floats, Unity's Range includes both min and max.
        return UnityEngine.Random.Range(min, max);
    }
    public int RandomInt(int min, int max)
    {
        // With ints, max is excluded: RandomInt(0, 3) returns 0, 1 or 2.
        return UnityEngine.Random.Range(min, max);
    }

    /// <summary>
    /// 检查spin的皮肤是否正确
    /// </summary>
    /// <param name="sda"></param>
    public bool CheckSpineSkin(SkeletonAnimation sda, string skin)
    {
        // True means there is a problem: no animation, no skeleton yet, no data or no skin with
        // that name. False only when the skin is found.
        if (sda == null) { DebugError("CheckSpineSkin的SkeletonAnimation为null");return true; }
        if (sda.skeleton == null) { return true; }
        if (sda.skeleton.Data == null) { return true; }
        if (sda.skeleton.Data.FindSkin(skin) == null) { return true; }

        return false;
    }

    public static bool IsFileExist(string localPath)
    {
        // False for a directory or a path that does not exist; a path with invalid characters
        // makes the FileInfo constructor throw.
        FileInfo fileInfo = new FileInfo(localPath);
        return fileInfo.Exists;
    }

    public static void HttpDownLoad(string serverUrl, string localUrl)
    {
        // Synchronous download that reads the body as UTF-8 text and writes it as text, replacing
        // any existing file; only suitable for text files, and HTTP errors throw.
        HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(serverUrl);
        httpWebRequest.Method = "GET";
        using (WebResponse webResponse = httpWebRequest.GetResponse())
        {
            StreamReader sr = new StreamReader(webResponse.GetResponseStream(), Encoding.UTF8);
            // The response stream reader is not disposed separately; the using block disposes the
            // response.
            File.WriteAllText(localUrl, sr.ReadToEnd());
        }
    }

    public static bool WebFileExist(string serverUrl)
    {
        try
        {
            //.net 自带类HttpWebRequest 类
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.CreateDefault(new Uri(serverUrl));
            // A HEAD request with a one-second timeout; only status 200 counts, and any failure,
            // timeout or 404 included, returns false.
            httpWebRequest.Method = "HEAD";
            httpWebRequest.Timeout = 1000;

            // Disposing the response frees the connection before returning.
            using (HttpWebResponse response = (HttpWebResponse)httpWebRequest.GetResponse())
            {
                return response.StatusCode == HttpStatusCode.OK;//webrequery中的状态等于找到的，说明存在
            }
        }
        catch (Exception)
        {
            return false;
        }
    }

    public static string ReadFileTxt(string localPath)
    {
        // Returns an empty string, never null, when reading fails.
        string txt = "";
        try
        {
            using (StreamReader sr = new StreamReader(localPath, Encoding.UTF8))//直接读取
            {
                txt = sr.ReadToEnd();//读到结尾
            }
        }
        catch (Exception ex)
        {
            // The exception details are dropped; only a fixed message is logged.
            Debug.LogError("读取文件失败");
        }
        return txt;
    }

    /// <summary>
    /// 读取文本
    /// </summary>
    /// <param name="fileName">文件名字</param>
    public void ReadStory(string fileName)
    {
        // Runs the loading as a coroutine so its result can be handed to Lua once it is ready.
        StartCoroutine(IEReadStory(fileName));
    }
    IEnumerator IEReadStory(string fileName)
    {
        // Uses the local copy when it exists; otherwise it downloads the server file into the
        // local path and reads it, or falls back to a fixed not-found text. The downloads block
        // the frame. The result is passed, with a fixed tag, to the Lua global function
        // CallLuaManager.
        string localPath = Root.STORY_LOCAL_RES_PATH + fileName + ".txt";
        string serverPath = Root.STORY_SERVER_PATH + fileName + ".txt";
        var txt = "";
    
        DebugLog("说书人下载地址:" + localPath + "服务器:"+ serverPath);
        // Once a story is downloaded, later calls read only the local copy, so a newer server
        // version is not fetched again.
        if (IsFileExist(localPath))
        {
            txt = ReadFileTxt(localPath);
        }
        else
        {
            // The HEAD check times out after one second, so an unreachable server falls back
            // quickly.
            if (WebFileExist(serverPath))
            {
                HttpDownLoad(serverPath, localPath);
                txt = ReadFileTxt(localPath);
            }
            else
            {
                // Sent to Lua the same way as a real story, so the Lua side receives text in every
                // case.
                txt = "查无此书";
            }
        }

        //异步任务需要进行同步操作
        yield return new WaitUntil(() =>
        {
            return txt != null;
        });

        //回调lua告诉他完成
        AddLuaScript.luaEnv.Global.Get<XLua.LuaFunction>("CallLuaManager").Call("shuoshuren", txt);
    }
}
