/*
 * Runs as a component at startup. Check fetches the APK address and the version list, then
 * compares them with the local app version, the local files and the resource version stored in
 * PlayerPrefs. Depending on the result it enters the game or has UpdateCheckPanel show a prompt.
 * When DownLoadRes is called, it fetches every listed file in order, writes each under
 * Root.LOCAL_RES_PATH, and stores the new version only after all succeed, so an interrupted
 * download is checked again on the next start.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Checks the resource list on the CDN and downloads what is new. The list at Root.SERVER_RES_URL_VER holds
/// one entry a line: the app version, the resource version, then the files. UpdateCheckPanel shows the outcome
/// (1 download prompt, 2 resource check failed, 3 server upgraded, 4 no connection).
/// </summary>
public class ResUpdate : MonoBehaviour
{
    const string ResVersionKey = "ResVersion";
    string[] _Files = new string[0];
    int _ResVersion;

    void Start()
    {
        StartCoroutine(Check());
    }

    IEnumerator Check()
    {
        Tip("正在检查资源");
        UnityWebRequest apk = UnityWebRequest.Get(Root.SERVER_RES_URL_APK);
        yield return apk.SendWebRequest();
        // A failed request leaves _ApkUrl empty, and the check still goes on.
        Root._ApkUrl = apk.error == null ? apk.downloadHandler.text.Trim() : "";

        UnityWebRequest ver = UnityWebRequest.Get(Root.SERVER_RES_URL_VER);
        yield return ver.SendWebRequest();
        string[] lines = ver.error == null ? ver.downloadHandler.text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
        // Fewer than two lines, or a resource version that is not an integer, ends the check with
        // code 4.
        if (lines.Length < 2 || !int.TryParse(lines[1].Trim(), out _ResVersion))
        {
            Tip("资源列表获取失败 " + ver.error);
            UpdateCheckPanel._Instance.ShowSurePanel(4, "");
            yield break;
        }
        _Files = new string[lines.Length - 2];
        for (int i = 2; i < lines.Length; i++) _Files[i - 2] = lines[i].Trim();

        // Checked in order: app version mismatch, then any listed file missing locally, then a
        // resource version newer than the stored one.
        if (lines[0].Trim() != Root._Version)
            UpdateCheckPanel._Instance.ShowSurePanel(3, "");
        else if (Array.Exists(_Files, f => !File.Exists(Root.LOCAL_RES_PATH + f)))
            UpdateCheckPanel._Instance.ShowSurePanel(2, "");
        else if (_ResVersion > PlayerPrefs.GetInt(ResVersionKey, 0))
        {
            long size = DownloadSize();
            // Example: 3145728 bytes shows as 3.00MB. A -1 from DownloadSize shows code 4 instead.
            UpdateCheckPanel._Instance.ShowSurePanel(size < 0 ? 4 : 1, string.Format("发现新资源（{0:F2}MB），是否下载？", size / 1048576.0));
        }
        else
        {
            Tip("资源已是最新");
            EnterGame();
        }
    }

    /// <summary>The bytes to download: each file's length as the server tells it; -1 when a file cannot be had.</summary>
    long DownloadSize()
    {
        // One blocking HEAD request per file, on the calling thread, so the frame waits until all
        // are answered.
        long size = 0;
        foreach (string f in _Files)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(Root.SERVER_RES_URL + f);
                request.Method = "HEAD";
                using (WebResponse response = request.GetResponse()) size += response.ContentLength;
            }
            catch (WebException e)
            {
                Tip("资源下载失败：" + f + " " + e.Message);
                // The first file that fails aborts the total.
                return -1;
            }
        }
        return size;
    }

    public void DownLoadRes()
    {
        StartCoroutine(DownLoad());
    }

    IEnumerator DownLoad()
    {
        for (int i = 0; i < _Files.Length; i++)
        {
            Tip(string.Format("正在下载资源 {0}/{1}：{2}", i + 1, _Files.Length, _Files[i]));
            UnityWebRequest request = UnityWebRequest.Get(Root.SERVER_RES_URL + _Files[i]);
            yield return request.SendWebRequest();
            if (request.error != null)
            {
                Tip("资源下载失败：" + _Files[i] + " " + request.error);
                UpdateCheckPanel._Instance.ShowSurePanel(4, "");
                yield break;
            }
            // Overwrites any existing file. A later failure leaves the earlier files written but
            // the stored version unchanged.
            File.WriteAllBytes(Root.LOCAL_RES_PATH + _Files[i], request.downloadHandler.data);
            // Example: after 2 of 4 files, progress is 0.5.
            UpdateCheckPanel._Instance.SetProgress((i + 1f) / _Files.Length);
        }
        PlayerPrefs.SetInt(ResVersionKey, _ResVersion);
        PlayerPrefs.Save();
        Tip("资源下载完成");
        EnterGame();
    }

    void Tip(string msg)
    {
        UpdateCheckPanel._Instance.SetTip(msg);
        Debug.Log(msg);
    }

    void EnterGame()
    {
        Tip("进入游戏");
        // Attaches AddLuaScript to Root's object before the hot-fix entry starts.
        Root._Instance.gameObject.AddComponent<AddLuaScript>();
        Root._Instance.AddHotFixEnter();
    }
}
