/*
 * Static helpers for checking and reading local files, downloading over HTTP, checking whether a
 * server file exists, and playing UI sound effects. The methods keep no state and do not depend on
 * one another. The sound helpers dereference AudioManager._Instance, so that singleton must be set
 * before they run.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using UnityEngine;

namespace HotFix_Project
{
    /// <summary>
    /// 游戏助手
    /// </summary>
    public class GameHelp
    {

        #region 文件操作
        /// <summary>
        /// 判断文件是否存在
        /// </summary>
        public static bool IsFileExist(string localPath)
        {
            // Exists is false for a missing file or a directory path, while the constructor itself
            // throws on a null or malformed path.
            FileInfo info = new FileInfo(localPath);
            return info.Exists;
        }
        /// <summary>
        /// 从指定链接下载文件
        /// </summary>
        public static void HttpDownLoad(string serverUrl, string localUrl)
        {
            // Nothing here catches errors, so a failed request or an error status throws from
            // GetResponse before any local file is written.
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(serverUrl);
            request.Method = "GET";
            using (WebResponse response = request.GetResponse())
            {
                Stream downLoadStream = response.GetResponseStream();
                StreamReader sr = new StreamReader(downLoadStream, Encoding.UTF8);
                // The whole body is decoded as UTF-8 text and written in one call, replacing any
                // existing file at localUrl.
                File.WriteAllText(localUrl, sr.ReadToEnd());
            }
        }
        /// <summary>
        /// 查询服务器文件是否存在
        /// </summary>
        public static bool WebFileExist(string serverUrl)
        {
            try
            {
                // A HEAD request asks only for headers, so no body is downloaded.
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.CreateDefault(new Uri(serverUrl));
                request.Method = "HEAD";
                // The timeout is in milliseconds, so this is one second; a timeout, bad URL or
                // error status lands in the catch and yields false.
                request.Timeout = 1000;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    // Only 200 OK counts; another success code such as 204 returns false.
                    return response.StatusCode == HttpStatusCode.OK;
                }
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// 读取指定路径文件
        /// </summary>
        public static string ReadFileTxt(string localPath)
        {
            string content = "";
            try
            {
                using (StreamReader sr = new StreamReader(localPath, Encoding.UTF8))
                {
                    content = sr.ReadToEnd();
                }
            }
            catch (Exception)
            {
                // The exception is swallowed, so an empty result means either an empty file or a
                // failed read.
                Debug.LogError("读取文件失败");
            }
            return content;
        }
        #endregion

        #region 播放音效
        /// <summary>
        /// 点击音效
        /// </summary>
        public static void ClickSound()
        {
            AudioManager._Instance.CreateEffectSound("sound", "Click");
        }
        /// <summary>
        /// 打开页面音效
        /// </summary>
        public static void OpenSound()
        {
            AudioManager._Instance.CreateEffectSound("sound", "打开页面");
        }
        /// <summary>
        /// 关闭页面音效
        /// </summary>
        public static void CloseSound()
        {
            AudioManager._Instance.CreateEffectSound("sound", "关闭页面");
        }
        #endregion



    }
}
