/*
 * Network and file helpers for the launcher. They fetch text or JSON from a URL through a
 * callback, check that a URL can be opened, download files either synchronously or with progress
 * callbacks, hash a file with MD5, and compare dotted version strings. The callback-based fetches
 * report failure by passing null rather than throwing.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Security.Cryptography;

namespace urVitaLauncher
{
    static class DataMgr
    {
        /// <summary>
        /// Builds on the string overload. An empty or failed response gives null to onResult;
        /// otherwise the text is deserialized into T.
        /// </summary>
        public static void WebRequest<T>(string getUrl, Action<T> onResult) where T : class
        {
            WebRequest(getUrl,
                text =>
                {
                    if (string.IsNullOrEmpty(text))
                    {
                        onResult(null);
                        return;
                    }
                    var result = JsonConvert.DeserializeObject<T>(text);
                    onResult(result);
                });
        }

        /// <summary>
        /// An error during the request, or while starting it, is reported as a null result. On
        /// success the whole response stream is read as text and the streams are closed before the
        /// callback runs.
        /// </summary>
        public static void WebRequest(string getUrl, Action<string> onResult)
        {
            using (var wc = new WebClient())
            {
                try
                {
                    wc.OpenReadCompleted += (sender, e) =>
                    {
                        if (e.Error != null)
                        {
                            onResult(null);
                            return;
                        }
                        // 읽기 완료
                        var sr = new StreamReader(e.Result);
                        var result = sr.ReadToEnd();

                        e.Result.Close();
                        sr.Close();

                        onResult(result);
                    };
                    wc.OpenReadAsync(new Uri(getUrl));
                }
                catch
                {
                    onResult(null);
                }
            }
        }

        /// <summary>
        /// Returns true only if the URL opens without an exception. The response is closed without
        /// being read.
        /// </summary>
        public static bool CheckUrl(string getUrl)
        {
            using (var wc = new WebClient())
            {
                try
                {
                    wc.OpenRead(getUrl).Close();
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        public static bool SaveData(string GetUrl, string path)
        {
            using (var wc = new WebClient())
            {
                try
                {
                    wc.DownloadFile(new Uri(GetUrl), path);
                    return true;
                }
                catch { return false; }
            }
        }

        /// <summary>
        /// Both callbacks are attached before the download starts. An exception while starting is
        /// swallowed, so the completed callback may never be called.
        /// </summary>
        public static void SaveDataAsync(string GetUrl, string path, Action<object, DownloadProgressChangedEventArgs> progresschanged, Action<object, AsyncCompletedEventArgs> completed)
        {
            using (var wc = new WebClient())
            {
                try
                {
                    wc.DownloadFileCompleted += new AsyncCompletedEventHandler(completed.Invoke);
                    wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler(progresschanged.Invoke);
                    wc.DownloadFileAsync(new Uri(GetUrl), path);
                }
                catch { return; }
            }
        }

        /// <summary>
        /// The file is read fully into memory. The result is the first 8 bytes of its MD5 digest,
        /// converted to a long by BitConverter.
        /// </summary>
        public static long CreateHashCode(MD5 md5, string fileName)
        {
            return BitConverter.ToInt64(md5.ComputeHash(File.ReadAllBytes(fileName)), 0);
        }

        /// <summary>
        /// Compares the numeric parts left to right. It returns 1 when one is greater, 2 when two
        /// is greater and 3 when they are equal. The number of parts compared follows one. Example:
        /// "1.2.10" against "1.2.9" with '.' returns 1 at the third part.
        /// </summary>
        public static int StringCompare(string one, string two, char split)
        {
            var oneIn = one.Split(split);
            var twoIn = two.Split(split);

            for (int i = 0; i < oneIn.Length; i++)
            {
                if(int.Parse(oneIn[i]) > int.Parse(twoIn[i]))
                {
                    return 1;
                }
                else if (int.Parse(oneIn[i]) < int.Parse(twoIn[i]))
                {
                    return 2;
                }
            }
            return 3;
        }

        public static bool IsUpdate(string remote, string current)
        {
            var net = GetVersionNumber(remote);
            var curr = GetVersionNumber(current);

            return (net.Item1, net.Item2, net.Item3).CompareTo((curr.Item1, curr.Item2, curr.Item3)) > 0;
        }

        /// <summary>
        /// Needs at least four dot-separated integers. Empty entries from doubled dots are dropped
        /// before indexing.
        /// </summary>
        static (int,int,int,int) GetVersionNumber(string version)
        {
            var buff = version.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            int main = int.Parse(buff[0]);
            int major = int.Parse(buff[1]);
            int minor = int.Parse(buff[2]);
            int revision = int.Parse(buff[3]);
            return (main, major, minor, revision);
        }
    }
}
