// Stands in for the outside web services the game asks: channel version API, activation, ID card, holidays, text check, word list.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

static class WebServices
{
    // The secrets the client code signs with (VersionIsUpdate.Getversion, SystemHelp.WordsToCheck).
    const string SignKey = "YOUR_SIGN_KEY", TextAppKey = "YOUR_APP_KEY", GameId = "8786";

    static readonly Dictionary<string, Func<Request, Reply>> services = new Dictionary<string, Func<Request, Reply>>
    {
        { "api.gamebox.example/gave/api/ApiGameAction.php", GameVersion },
        { "huodong.4399.com/hykb/admincdkey/codesapi.php", Activation },
        { "yxidcard.market.alicloudapi.com/idcard", IdCard },
        { "tool.bitefu.net/jiari/", Holiday },
        { "w.mobayx.com/test/matchService.do", TextCheck },
        { "words.example/qudao/kuaibao/words.json", WordList },
        { "www.notes.example/qudao/box/words.json", WordList },
    };

    public static Func<Request, Reply> Find(string host, string path) => services.TryGetValue(host + path, out var f) ? f : null;

    static string Md5(string s) => Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(s)));

    static string Cdn(string file) => File.ReadAllText(Path.Combine(WebProxy.Www, "cdn.example", "BFluffy", file), Encoding.UTF8);

    /// <summary>ac=readgameversion&amp;ts&amp;gameid&amp;token, token = md5("#gameid&amp;key*ts|"). VersionIsUpdate.GetVersionResult
    /// cuts this by ',' and ':', so the field order is fixed. Version and url are the CDN's (vdwjh.txt, apkurl.txt).</summary>
    static Reply GameVersion(Request r)
    {
        string gameid = r.F("gameid"), ts = r.F("ts");
        if (r.F("ac") != "readgameversion") return Reply.Json("{\"code\":\"103\",\"msg\":\"bad ac\"}");
        if (r.F("token") != Md5("#" + gameid + "&" + SignKey + "*" + ts + "|")) return Reply.Json("{\"code\":\"102\",\"msg\":\"token error\"}");
        if (gameid != GameId) return Reply.Json("{\"code\":\"104\",\"msg\":\"no such game\"}");
        string version = Cdn("vdwjh.txt").Split('\n')[0].Trim();
        string url = Cdn("apkurl.txt").Trim().Replace("/", "\\/");
        return Reply.Json("{\"code\":\"100\",\"data\":{\"msg\":\"success\",\"url\":\"" + url + "\",\"check\":\"0\",\"version\":\"" + version + "\"}}");
    }

    /// <summary>Activation codes are a licence check: this always refuses (101 stale ts, 102 bad token, else 104 no such code).</summary>
    static Reply Activation(Request r)
    {
        long.TryParse(r.F("ts"), out long ts);
        int code = Math.Abs(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - ts) > 300 ? 101
            : r.F("token") != Md5("#kb2" + r.F("ts") + "|" + r.F("key") + "$") ? 102 : 104;
        return Reply.Json("{\"code\":" + code + ",\"msg\":\"" + (code == 101 ? "request expired" : code == 102 ? "token error" : "no such code") + "\"}");
    }

    /// <summary>GET ?idcard&amp;realname with "Authorization: APPCODE x". No appcode: 403 with an empty body.
    /// status 1: a name and a well-formed 18-digit number (date, check digit); 2: not.</summary>
    static Reply IdCard(Request r)
    {
        string auth = r.Header("Authorization");
        if (!auth.StartsWith("APPCODE ") || auth.Substring(8).Trim() == "") return new Reply(403, "text/plain", new byte[0]);
        string id = r.F("idcard").ToUpperInvariant();
        bool ok = r.F("realname").Trim() != "" && id.Length == 18
            && DateTime.TryParseExact(id.Substring(6, 8), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _);
        int[] w = { 7, 9, 10, 5, 8, 4, 2, 1, 6, 3, 7, 9, 10, 5, 8, 4, 2 };
        int sum = 0;
        for (int i = 0; ok && i < 17; i++)
        {
            ok = char.IsAsciiDigit(id[i]);
            sum += (id[i] - '0') * w[i];
        }
        ok = ok && "10X98765432"[sum % 11] == id[17];
        return Reply.Json("{\"status\":" + (ok ? 1 : 2) + ",\"msg\":\"" + (ok ? "一致" : "不一致") + "\"}");
    }

    /// <summary>d=yyyyMMdd: "0" workday, "1" weekend, "2" fixed-date public holiday.</summary>
    static Reply Holiday(Request r)
    {
        if (!DateTime.TryParseExact(r.F("d"), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d))
            return Reply.Text("bad date", 400);
        int md = d.Month * 100 + d.Day;
        if (md == 101 || (md >= 501 && md <= 503) || (md >= 1001 && md <= 1007)) return Reply.Text("2");
        return Reply.Text(d.DayOfWeek == DayOfWeek.Saturday || d.DayOfWeek == DayOfWeek.Sunday ? "1" : "0");
    }

    static string[] Words() => File.ReadAllText(Path.Combine(WebProxy.Dir, "words.txt"), Encoding.UTF8).Replace(" ", "").Trim().Split('|', StringSplitOptions.RemoveEmptyEntries);

    /// <summary>?appid&amp;sign&amp;ts, sign = md5("appid=..&amp;ts=..&amp;key"); body toCheck. Answers {"start:end":{...},...}
    /// (inclusive char indexes) for each listed word found, {} when none.</summary>
    static Reply TextCheck(Request r)
    {
        if (r.F("sign") != Md5("appid=" + r.F("appid") + "&ts=" + r.F("ts") + "&" + TextAppKey)) return Reply.Json("{\"error\":\"sign\"}");
        string text = r.F("toCheck");
        int level = int.TryParse(r.F("level"), out int l) ? l : 1;
        var sb = new StringBuilder();
        foreach (string word in Words())
            for (int i = text.IndexOf(word, StringComparison.Ordinal); i >= 0; i = text.IndexOf(word, i + 1, StringComparison.Ordinal))
                sb.Append(sb.Length > 0 ? "," : "").Append("\"" + i + ":" + (i + word.Length - 1) + "\":{\"word\":\"" + word + "\",\"level\":" + level + "}");
        return Reply.Json("{" + sb + "}");
    }

    /// <summary>{"code":200,"version":yyyyMMdd,"file":"base64 of 'w1|w2|...'"} as SystemHelp.GetSensitiveWord cuts it.</summary>
    static Reply WordList(Request r)
    {
        string file = Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Join("|", Words()))).Replace("/", "\\/");
        string version = File.GetLastWriteTimeUtc(Path.Combine(WebProxy.Dir, "words.txt")).ToString("yyyyMMdd");
        return Reply.Json("{\"code\":200,\"version\":" + version + ",\"file\":\"" + file + "\"}");
    }
}
