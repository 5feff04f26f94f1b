/*
 * Tests DataMgr's JSON request, reachability check, downloads, file hash and version comparison
 * against an HttpListener that serves two in-memory files on a free loopback port. xUnit builds a
 * new instance for each test, so each test gets its own listener and temporary folder, which
 * Dispose closes and deletes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace urVitaLauncher.Tests
{
    // DataMgr against a small HTTP server on 127.0.0.1.
    public class DataMgrTests : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string url;
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "DataMgr-" + Guid.NewGuid().ToString("N"))).FullName;
        readonly byte[] data = new byte[200000];
        readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();

        public DataMgrTests()
        {
            // Seed 1 makes the 200000 download bytes the same on every run.
            new Random(1).NextBytes(data);
            files["/data.bin"] = data;
            files["/Patch.json"] = Encoding.UTF8.GetBytes("{\"patchItems\":[{\"pathName\":\"Data/a.bin\",\"hash\":123,\"fileSize\":4}]}");

            // Port 0 makes the OS pick a free port; the probe is stopped so that HttpListener can
            // bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            listener.Prefixes.Add(url);
            listener.Start();
            Task.Run(() =>
            {
                // Serves one request at a time: a known path gets its bytes with the default
                // status 200, and any other path gets 404. Closing the listener in Dispose makes
                // GetContext throw, which ends this task.
                while (listener.IsListening)
                {
                    var context = listener.GetContext();
                    if (files.TryGetValue(context.Request.Url.AbsolutePath, out byte[] body))
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    else
                        context.Response.StatusCode = 404;
                    context.Response.Close();
                }
            });
        }

        public void Dispose()
        {
            listener.Close();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Fails the test after 10 seconds instead of hanging when a callback never fires.
        /// </summary>
        static T Wait<T>(Task<T> task)
        {
            Assert.True(task.Wait(10000));
            return task.Result;
        }

        [Fact]
        public void WebRequestParsesJsonOrGivesNull()
        {
            var patch = new TaskCompletionSource<PatchList>();
            // SetResult serves as the callback, turning the callback API into a task; a 404 must
            // give null rather than throw.
            DataMgr.WebRequest<PatchList>(url + "Patch.json", patch.SetResult);
            PatchItem item = Assert.Single(Wait(patch.Task).patchItems);
            Assert.Equal("Data/a.bin", item.pathName);
            Assert.Equal(123, item.hash);

            var missing = new TaskCompletionSource<PatchList>();
            DataMgr.WebRequest<PatchList>(url + "missing.json", missing.SetResult);
            Assert.Null(Wait(missing.Task));
        }

        [Fact]
        public void CheckUrlAnswersReachability()
        {
            Assert.True(DataMgr.CheckUrl(url + "Patch.json"));
            Assert.False(DataMgr.CheckUrl(url + "missing.json"));
        }

        [Fact]
        public void SaveDataWritesFile()
        {
            string path = Path.Combine(dir, "saved.bin");
            Assert.True(DataMgr.SaveData(url + "data.bin", path));
            Assert.Equal(data, File.ReadAllBytes(path));
            // SaveData reports a 404 as false.
            Assert.False(DataMgr.SaveData(url + "missing.bin", Path.Combine(dir, "missing.bin")));

            string asyncPath = Path.Combine(dir, "async.bin");
            int progress = 0;
            var completed = new TaskCompletionSource<AsyncCompletedEventArgs>();
            // The async download must report progress at least once and complete with no error.
            DataMgr.SaveDataAsync(url + "data.bin", asyncPath, (sender, e) => progress++, (sender, e) => completed.SetResult(e));
            Assert.Null(Wait(completed.Task).Error);
            Assert.True(progress > 0);
            Assert.Equal(data, File.ReadAllBytes(asyncPath));
        }

        [Fact]
        public void HashIsFirst8BytesOfMd5()
        {
            string path = Path.Combine(dir, "abc.txt");
            File.WriteAllText(path, "abc");
            // The expected value is the first 8 digest bytes read little-endian: 90 01 50 98 3c d2
            // 4f b0 reversed gives B04FD23C98500190.
            using (var md5 = MD5.Create())
            {
                // MD5("abc") = 900150983cd24fb0...
                Assert.Equal(unchecked((long)0xB04FD23C98500190), DataMgr.CreateHashCode(md5, path));
            }
        }

        [Fact]
        public void VersionCompare()
        {
            // StringCompare gives 1 when the first string is greater, 2 when the second is, and 3
            // when they are equal, comparing parts as numbers: 2 against 10 gives 2.
            Assert.Equal(1, DataMgr.StringCompare("1.2.3", "1.2.2", '.'));
            Assert.Equal(2, DataMgr.StringCompare("1.2.3", "1.10.0", '.'));
            Assert.Equal(3, DataMgr.StringCompare("1.2.3", "1.2.3", '.'));

            Assert.True(DataMgr.IsUpdate("1.0.1.0", "1.0.0.0"));
            Assert.False(DataMgr.IsUpdate("1.0.0.0", "1.0.0.0"));
            Assert.False(DataMgr.IsUpdate("1.0.9.0", "1.1.0.0"));
        }
    }
}
