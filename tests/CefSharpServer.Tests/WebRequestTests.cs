/*
 * Checks HTTP access from the browser side against a local EchoServer. It covers the JSObject's
 * synchronous and asynchronous webRequest, and Downloader's file download and naming. It also
 * covers the download handler that picks a free file name and completes a task. Each test gets a
 * new server and a new empty folder, and the server is disposed afterwards. RefusedUrl is a local
 * address used wherever a request must fail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using CefSharp;
using Newtonsoft.Json.Linq;
using Stubs;
using Xunit;

namespace CefSharpServer.Tests
{
    public class WebRequestTests : IDisposable
    {
        /// <summary>
        /// Answers "<method> <body>" with an X-Answer header; /fail answers status 500, and paths
        /// ending in "/" have no file name.
        /// </summary>
        private class EchoServer : LoopbackServer
        {
            /// <summary>
            /// Every request the server received, in arrival order, so tests can check headers and
            /// cookies.
            /// </summary>
            public readonly List<HttpListenerRequest> Requests = new List<HttpListenerRequest>();

            protected override void Answer(HttpListenerRequest request, HttpListenerResponse response)
            {
                Requests.Add(request);
                var body = new StreamReader(request.InputStream).ReadToEnd();
                // Only /fail gets status 500; the body still echoes the method and the request
                // body.
                response.StatusCode = request.Url.AbsolutePath == "/fail" ? 500 : 200;
                response.AddHeader("X-Answer", "yes");
                Write(response, Encoding.UTF8.GetBytes($"{request.HttpMethod} {body}"));
            }
        }

        private readonly EchoServer Server = new EchoServer();
        private readonly string Folder = TestHost.NewFolder();
        private const string RefusedUrl = "http://127.0.0.1:1/a.txt";

        public void Dispose()
        {
            Server.Dispose();
        }

        [Fact]
        public void PageWebRequestsReachTheServer()
        {
            TestHost.Start();
            using (var container = new OffscreenBrowser(DummyBrowserContext.Instance))
            {
                var browser = (ScrapingBrowser)container.ScrapingBrowser;
                browser.Initialize("helium://start", null).Wait();
                var js = browser.JSObject;

                // Sends headers as a JSON object, a flag marking the body as base64, and the body.
                // The answer is JSON holding the response text and the response headers.
                var answer = JObject.Parse(js.webRequest(Server.Url + "/echo", "POST", "{\"X-Test\":\"1\",\"Content-Type\":\"text/plain\"}", true, Convert.ToBase64String(Encoding.UTF8.GetBytes("hello")), 0, false));
                Assert.Equal("POST hello", (string)answer["response"]);
                Assert.Equal("yes", (string)answer["headers"]["X-Answer"]);
                Assert.Equal(("1", "text/plain"), (Server.Requests[0].Headers["X-Test"], Server.Requests[0].ContentType));

                // A plain-text body with its flag false. The last flag true returns the response
                // as base64, and the 500 status still yields an answer.
                answer = JObject.Parse(js.webRequest(Server.Url + "/fail", "PUT", null, false, "text", 0, true));
                Assert.Equal("PUT text", Encoding.UTF8.GetString(Convert.FromBase64String((string)answer["response"])));

                var frame = (Frame)container.ChromeBrowser.GetMainFrame();
                // Async requests answer by running a promise accept or reject script in the frame,
                // so two scripts cover both the successful and the refused request.
                js.webRequestAsync(frame.Identifier, 4, Server.Url + "/echo", "GET", null, false, null, 0, false);
                js.webRequestAsync(frame.Identifier, 5, RefusedUrl, "GET", null, false, null, 0, false);
                TestHost.Pump(() => frame.Scripts.Count == 2);
                Assert.Contains(frame.Scripts, s => s.StartsWith("window.___global.promises.accept(4, {") && s.Contains("\"response\": \"GET \""));
                Assert.Contains(frame.Scripts, s => s.StartsWith("window.___global.promises.reject(5, \""));
            }
        }

        private string Download(string path, string targetFile, bool overwrite)
        {
            var cookies = new[] { new CefSharp.Cookie { Name = "session", Value = "42", Path = "/", Domain = "127.0.0.1" } };
            // Sends the extra header and cookie with the download. The target name may be null,
            // and overwrite decides whether an existing file is replaced.
            return Downloader.Download(Server.Url + path, Folder, targetFile, overwrite, new Dictionary<string, string> { ["X-Test"] = "2" }, cookies, 5000, null).Result;
        }

        [Fact]
        public void DownloaderSavesUnderAFreeSafeName()
        {
            // An explicit target name is used as given; with none, the name comes from the URL
            // path.
            Assert.Equal("named.txt", Download("/files/a.txt", "named.txt", false));
            Assert.Equal("GET ", File.ReadAllText(Path.Combine(Folder, "named.txt")));
            Assert.Equal(("2", "42"), (Server.Requests[0].Headers["X-Test"], Server.Requests[0].Cookies["session"].Value));

            Assert.Equal("a.txt", Download("/files/a.txt", null, false));
            File.WriteAllText(Path.Combine(Folder, "a.txt"), "kept");
            // With a.txt present and overwrite false, " (1)" goes before the extension and the
            // existing file is left alone.
            Assert.Equal("a (1).txt", Download("/files/a.txt", null, false));
            Assert.Equal("kept", File.ReadAllText(Path.Combine(Folder, "a.txt")));
            Assert.Equal("a.txt", Download("/files/a.txt", null, true));
            Assert.Equal("GET ", File.ReadAllText(Path.Combine(Folder, "a.txt")));

            // A path ending in "/" has no file name, so a 12-character lower-case alphanumeric
            // name is generated.
            Assert.Matches("^[a-z0-9]{12}$", Download("/files/", null, false));
            // A slash in the requested name becomes an underscore.
            Assert.Equal("x_y.txt", Path.GetFileName(Downloader.CreateTargetFile(Folder, false, "x/y.txt").Name));
            // A failed download returns text starting with "<" instead of a file name.
            Assert.StartsWith("<", Downloader.Download(RefusedUrl, Folder, null, false, null, null, 5000, null).Result);
        }

        [Fact]
        public void DownloadHandlerSavesUnderAFreeNameAndReportsIt()
        {
            File.WriteAllText(Path.Combine(Folder, "report.pdf"), "");
            var completion = new TaskCompletionSource<string>();
            var handler = new DisposableDownloadHandler(Folder, null, completion);
            var callback = new Callback();

            // Picks the next free name, report (1).pdf, passes the full path and false to the
            // callback, and disposes the callback.
            handler.OnBeforeDownload(null, null, new DownloadItem { SuggestedFileName = "report.pdf" }, callback);
            Assert.Equal(new object[] { Path.Combine(Folder, "report (1).pdf"), false }, callback.Arguments);
            Assert.True(callback.IsDisposed);
            // The task stays open while the download is in progress and completes with the chosen
            // file name once it is complete.
            handler.OnDownloadUpdated(null, null, new DownloadItem { IsInProgress = true }, null);
            Assert.False(completion.Task.IsCompleted);
            handler.OnDownloadUpdated(null, null, new DownloadItem { IsInProgress = false, IsComplete = true }, null);
            Assert.Equal("report (1).pdf", completion.Task.Result);

            var cancelled = new TaskCompletionSource<string>();
            var cancelledHandler = new DisposableDownloadHandler(Folder, null, cancelled);
            cancelledHandler.OnBeforeDownload(null, null, new DownloadItem { SuggestedFileName = "report.pdf" }, new Callback());
            // Ending without completion faults the task. An update arriving with no file chosen
            // faults it with the no-name message.
            cancelledHandler.OnDownloadUpdated(null, null, new DownloadItem { IsInProgress = false }, null);
            Assert.Equal("Download did not complete.", cancelled.Task.Exception.InnerException.Message);

            var failed = new TaskCompletionSource<string>();
            new DisposableDownloadHandler(Folder, null, failed).OnDownloadUpdated(null, null, new DownloadItem(), null);
            Assert.Equal("Downloaded file has no name.", failed.Task.Exception.InnerException.Message);
        }
    }
}
