/*
 * Checks for a newer APK and for required companion apps, then sends the player to a download
 * page. UpdateApk sends a signed form request through Getversion and Post, parses the reply with
 * GetVersionResult, and stores the download URL and server version in static fields.
 * checkIsInstall fetches a PackageModel with HttpGet and probes Android's PackageManager for its
 * expected and undesirable package names. The static apkURL is shared by all of these: each path
 * sets it, and the Jump methods open whatever it holds through CPlatfromFactory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
public class VersionIsUpdate : MonoBehaviour
{
    private static string GameId = "8786";
    /// <summary>
    /// Stays empty until UpdateApk reads a version from the server, so before that isUpdate reports
    /// true for any non-empty local version.
    /// </summary>
    private static string ServerVersion = "";
    public static string apkURL = "https://www.gamebox.example/a/118975.htm";
    private void Start()
    {
        SystemHelp._Instance.EveryDayFirst();
        gameObject.AddComponent<ResUpdate>();
    }

    private IEnumerator HttpsTime()
    {
        string url = "https://www.notes.example/qudao/box/words.json";
        UnityWebRequest request = UnityWebRequest.Get(url);
        yield return request.SendWebRequest();
        // A non-empty response body leads to the package check. An empty body shows panel 4
        // instead.
        if (request.downloadHandler.text != "")
        {
            if (IsDownFriendAPK() ==true)
            {
                // Shows the message that checkIsInstall stored on Root during IsDownFriendAPK.
                UpdateCheckPanel._Instance.ShowSurePanel(5, Root._Msg4399);
            }
            else
            {
                SystemHelp._Instance.EveryDayFirst();
            }
        }
        else
        {
            UpdateCheckPanel._Instance.ShowSurePanel(4, "");
        }
    }

    public static void JumpWeb(string url)
    {
        // apkURL must be set before the platform object is created, because DoPlatformUpdate reads
        // the static field.
        apkURL = url;
        CPlatfromFactory factory = new CPlatfromFactory();
        factory.CreatePlatfrom(GetPlatfom()).DoPlatformUpdate();
    }

    public static void JumpExchange()
    {
        apkURL = "https://bbs.gamebox.example/forum-3486.htm";
        CPlatfromFactory factory = new CPlatfromFactory();
        factory.CreatePlatfrom(GetPlatfom()).DoPlatformUpdate();
    }

    public static void JumpFriendApk()
    {
        // Opens whatever apkURL holds at this point, for example the fallback page set by
        // IsDownFriendAPK or the link set by UpdateApk.
        CPlatfromFactory factory = new CPlatfromFactory();
        factory.CreatePlatfrom(GetPlatfom()).DoPlatformUpdate();
    }
    public bool isUpdate()
    {
        if (Root._Version!= ServerVersion)
            return true;
        return false;
    }

    /// <summary>
    /// 获取平台
    /// </summary>
    /// <returns></returns>
    public static string GetPlatfom()
    {
        // Hardcoded, so CPlatfromFactory always builds the Android updater.
        string platfom = "Android";

        return platfom;
    }

    /// <summary>
    /// APk是否有跟新
    /// </summary>
    /// <returns></returns>
    public bool UpdateApk()
    {
        // The list holds code, message, download URL, install flag and server version, in that
        // order. It holds only the code when the code is not "100".
        List<string> list = GetVersionResult(VersionIsUpdate.GameId);
        // The && stops early, so list[1] is read only after a "100" code guarantees five entries.
        if(list[0]=="100"&&list[1]=="success")
        {
            apkURL = list[2];
            // A flag of -1 means no update, even when the versions differ. Any other integer goes
            // on to the version comparison, and a non-integer makes int.Parse throw.
            if (int.Parse(list[3])==-1)
            {
                return false;
            }
            else
            {
                ServerVersion = list[4];
                if (ServerVersion==Root._Version)
                    return false;
                return true;
            }
        }
        else
        {
            return false;
        }
    }

    public List<string> GetVersionResult(string gameid)
    {
        List<string> vs = new List<string>();
        // The reply is split on commas, and each field is then cut by colon and quote. This works
        // only while the field order and punctuation match what the indexes below expect.
        string[] result=Getversion(gameid).Split(',');
            // For a field such as {"code":"100", the colon split gives "100" with its quotes, and
            // index 1 of the quote split gives 100.
            string code=result[0].Split(':')[1].Split('"')[1];//代码
            vs.Add(code);
            if(code=="100")
            {
                string message=result[1].Split(':')[2].Split('"')[1];//信息
                vs.Add(message);
                string apkUrl=result[2].Split(':')[2].Split('"')[0];//下载地址
                    apkUrl = "https:" + apkUrl.Replace("\\/", "/");
                 vs.Add(apkUrl);
            string mInstall = result[3].Split(':')[1].Split('"')[1];//是否检验
            vs.Add(mInstall);
            string server = result[4].Split(':')[1].Split('"')[1];
            vs.Add(server);
            }
            return vs;
    }

    /// <summary>
    /// 获取HB版本
    /// </summary>
    /// <param name="gameid"></param>
    /// <returns></returns>
    static string Getversion(string gameid)
    {

        // The token is filled in only after the salt is built from the other entries, so it is
        // sent empty until then.
        Dictionary<string, string> p = new Dictionary<string, string>()
        {
            {"ac","readgameversion" },
            {"ts",GetTimeStamp()??"" },
            { "gameid",gameid??""},
            { "token","" },
        };
        //注意这里 salt 的特殊格式，要与服务端匹配
        string key = "YOUR_SIGN_KEY";
        // Builds the salt as "#" + gameid + "&" + key + "*" + ts + "|". Its MD5 is the request
        // token, so any change to this layout or to the timestamp changes the signature.
        var salt = "#" + p["gameid"] + "&" + key + "*" + p["ts"] + "|";
        p["token"] = GetMD5(salt);

        return Post("https://api.gamebox.example/gave/api/ApiGameAction.php", p);
    }


    public static string Post(string url, Dictionary<string, string> dic)
    {
        //设置要发送的post字符串
        string status = "";
        var request = (HttpWebRequest)WebRequest.Create(url);
        request.Method = "POST";
        request.ContentType = "application/x-www-form-urlencoded";
        var sb = new StringBuilder();
        var i = 0;
        // Builds key=value pairs joined by "&" in the dictionary's enumeration order. Values are
        // written as they are, without URL encoding.
        foreach (var item in dic)
        {
            //开始拼接我们的字符串
            if (i > 0)
                sb.Append("&");
            sb.AppendFormat("{0}={1}", item.Key, item.Value);
            i++;
        }
        //打印我们拼接好的post参数，和比一会服务端显示的接受参数
        Console.WriteLine(sb.ToString());
        byte[] data = Encoding.UTF8.GetBytes(sb.ToString());//声明一个UTF8编码对象
        //通过字符编码转为Byte[]
        request.ContentLength = data.Length;
        //将参数添加到request流中
        using (var s = request.GetRequestStream())
        {
            s.Write(data, 0, data.Length);
            s.Close();
        }
        //接受post反回来的数据
        using (var sr = new StreamReader(((HttpWebResponse)request.GetResponse()).GetResponseStream(), Encoding.UTF8))
        {
            status = sr.ReadToEnd();
        }

        return status;
    }

    public static string GetTimeStamp()
    {
        // Whole seconds between the local DateTime.Now and 1970-01-01, converted to a decimal
        // string.
        return Convert.ToInt64((DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
    }

    public static string GetMD5(string myString)
    {
        var md5 = new MD5CryptoServiceProvider();
        var fromData = Encoding.UTF8.GetBytes(myString);
        var targetData = md5.ComputeHash(fromData);
        string byte2String = null;
        for (int i = 0; i < targetData.Length; i++)
        {
            // Each byte becomes two lowercase hex digits, so the 16-byte MD5 gives a 32-character
            // string.
            byte2String += targetData[i].ToString("x2");
        }
        return byte2String;
    }
    /// <summary>
    /// 是否下载运维的APK
    /// </summary>
    /// <returns></returns>
    public bool IsDownFriendAPK()
    {
        // Each call to checkIsInstall runs the whole check again, including its network request. A
        // package that was not found, or a network failure, both point apkURL at the fallback
        // page.
        if (checkIsInstall(GameId).status == Status.NotInstallError || checkIsInstall(GameId).status == Status.WebError)
        {
            apkURL = "https://www.gamebox.example/";
            return true;
        }
        return false;
    }

    public static CheckApkInstallResult checkIsInstall(string gameID)
    {
        CheckApkInstallResult result = new CheckApkInstallResult();
        // Starts as NotInstallError, so an exception other than WebException leaves that status
        // with only the "系统异常" message.
        result.status = Status.NotInstallError;
        try
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity").Call<AndroidJavaObject>("getPackageManager", new object[0]);
            if (jo != null)
            {
                // HttpGet converts every failure into a WebException, which the catch below maps
                // to WebError.
                PackageModel packageResult = HttpGet("https://api.gamebox.example", "/qudao/box/", gameID);
                if (packageResult != null)
                {
                    var expectedList = packageResult.expected;
                    if (expectedList != null)
                    {
                        for (int i = 0; i < expectedList.Length; i++)
                        {
                            try
                            {
                                // On Android, getPackageInfo throws for a package that is not
                                // installed. The empty catch swallows that, so the loop goes on to
                                // the next name.
                                AndroidJavaObject packManager = jo.Call<AndroidJavaObject>("getPackageInfo", expectedList[i], 0);
                                if (packManager != null)
                                {
                                    result.status = Status.Success;
                                    break;
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    // Undesirable packages are checked only when no expected package was found.
                    var malwareList = packageResult.undesirable;
                    if (result.status == Status.Success) { }
                    else if (malwareList != null)
                    {
                        for (int i = 0; i < malwareList.Length; i++)
                        {
                            try
                            {
                                AndroidJavaObject packManager = jo.Call<AndroidJavaObject>("getPackageInfo", malwareList[i], 0);
                                if (packManager != null)
                                {
                                    result.status = Status.UnExpected;
                                    // Relies on undesirable_appname being parallel to undesirable,
                                    // so the name at index i replaces {appname} in malwaremsg.
                                    string appName = packageResult.undesirable_appname[i];
                                    result.msg = packageResult.malwaremsg.Replace("{appname}", appName);

                                    break;
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    // Only this status takes the not-installed message and the game link from the
                    // server model.
                    if (result.status == Status.NotInstallError)
                    {
                        result.msg = packageResult.notinstallmsg;
                        result.link = packageResult.gameurl;
                    }
                }
            }
        }
        catch (WebException)
        {
            result.status = Status.WebError;
            result.msg = "网络异常";
        }
        catch (Exception)
        {
            result.msg = "系统异常";
        }
        // Stores the message even when it is null, for example after a Success result.
        Root._Msg4399 = result.msg;
        return result;
    }

    public class CPlatfromFactory
    {
        /// <summary>
        /// Returns null for any name other than "Android" or "EXE".
        /// </summary>
        public IPlatformUpdate CreatePlatfrom(string platfrom)
        {
            IPlatformUpdate result = null;
            if (platfrom.Equals("Android"))
            {
                result = new CAndroidUpdate();
            }
            else if (platfrom.Equals("EXE"))
            {
                result = new CEXEUpdate();
            }
            return result;
        }
    }
    public interface IPlatformUpdate
    {
        void DoPlatformUpdate();
    }
    public class CAndroidUpdate : IPlatformUpdate
    {
        public void DoPlatformUpdate()
        {
            // Both platform classes open the same static apkURL.
            Application.OpenURL(VersionIsUpdate.apkURL);
        }
    }
    public class CEXEUpdate : IPlatformUpdate
    {
        public void DoPlatformUpdate()
        {
            Application.OpenURL(VersionIsUpdate.apkURL);
        }
    }

    #region EXE下载APK设置
    public static PackageModel HttpGet(string host, string url, string data)
    {
        PackageModel model = null;
        try
        {
            // The query string is built only when data is non-empty. For example, host +
            // "/qudao/box/" + "api2.php?gid=" + gameID.
            url = host + url + "api2.php" + (data == "" ? "" : "?gid=") + data;
            HttpWebRequest Req = null;
            if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                // ServerCertificateValidationCallback is a process-wide setting, so it also
                // applies to every later HTTPS request in the app.
                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
                Req = WebRequest.Create(url) as HttpWebRequest;
                Req.ProtocolVersion = HttpVersion.Version10;
            }
            else
            {
                Req = WebRequest.Create(url) as HttpWebRequest;
            }
            // Five-second timeout. A timeout throws, and the catch below turns it into a
            // WebException.
            Req.Timeout = 5000;
            Req.AllowAutoRedirect = true;
            Req.UserAgent = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 5.2; .NET CLR 1.1.4322; .NET CLR 2.0.50727)";
            Req.Accept = "*/*";
            Req.Method = "GET";
            Req.ContentType = "text/html;charset=UTF-8";
            using (HttpWebResponse response = (HttpWebResponse)Req.GetResponse())
            {
                Stream resStream = response.GetResponseStream();
                StreamReader stream = new StreamReader(resStream, Encoding.GetEncoding("utf-8"));
                // JsonUtility fills only the fields of PackageModel whose names match, and missing
                // arrays stay null. The null checks in checkIsInstall guard against this.
                model = JsonUtility.FromJson<PackageModel>(stream.ReadToEnd());
                stream.Close();
                resStream.Close();
                response.Close();
            }
        }
        catch (System.Exception)
        {
            throw new WebException();
        }

        return model;
    }
    private static bool CheckValidationResult(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
    {
        // Accepts the certificate only when the platform reported no SSL policy errors.
        return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
    }
    #endregion
}
[Serializable]
public class PackageModel
{
    /// <summary>
    /// Package names whose presence sets the check to Success.
    /// </summary>
    public string[] expected;
    /// <summary>
    /// Package names that set the check to UnExpected when found. Entries are matched by index to
    /// undesirable_appname.
    /// </summary>
    public string[] undesirable;
    public string[] undesirable_appname;
    public string malwaremsg;
    public string notinstallmsg;
    public string gameurl;
}

public enum Status
{
    NotInstallError, UnExpected, WebError, Success
}
[Serializable]
public class CheckApkInstallResult
{
    public Status status;
    public string msg;
    public string link;
}
