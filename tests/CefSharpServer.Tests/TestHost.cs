using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using CefSharp;
using CefSharp.Callback;
using CefSharpServer.Utils;
using Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CefSharpServer.Tests
{
    /// <summary>
    /// Points the browsers' version refresh at the loopback feed before any browser is made, and
    /// does the engine's part where a test needs it. Tests call Start before they make a browser.
    /// </summary>
    public static class TestHost
    {
        public const string FeedVersion = "120.0.6099.71";

        private static readonly ChromeVersionFeed Feed = new ChromeVersionFeed(new Dictionary<string, Dictionary<string, string>>
        {
            ["mac"] = new Dictionary<string, string> { ["stable"] = "1.0.0.0" },
            ["win64"] = new Dictionary<string, string> { ["beta"] = "2.0.0.0", ["stable"] = FeedVersion },
        });

        static TestHost()
        {
            ChromeVersion.CHROME_VERSION_URL = Feed.Url + "/all.json";
            // A fresh cache keeps the browsers from refreshing it; the version test drives the one refresh.
            new ChromeVersion.SavedData { Version = FeedVersion, Expiration = DateTime.Now.AddDays(1) }.Save();
        }

        public static void Start()
        {
        }

        public static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Runs the WinForms message loop until done answers true.
        /// </summary>
        public static void Pump(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(watch.ElapsedMilliseconds < 10000, "Timed out.");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Reads a resource handler as the engine does: open, headers, then the body.
        /// </summary>
        public static (Response Response, string RedirectUrl, string Body) Read(IResourceHandler handler, IRequest request)
        {
            var callback = new Callback();
            Assert.True(handler.Open(request, out var handleRequest, callback));
            if (!handleRequest)
                Pump(() => callback.Continued);

            var response = new Response();
            handler.GetResponseHeaders(response, out _, out var redirectUrl);
            var body = new MemoryStream();
            var buffer = new byte[1024];
            while (handler.Read(new MemoryStream(buffer), out var bytesRead, new Callback()))
                body.Write(buffer, 0, bytesRead);
            return (response, redirectUrl, System.Text.Encoding.UTF8.GetString(body.ToArray()));
        }
    }

    /// <summary>
    /// The engine's callbacks; each records how it was continued.
    /// </summary>
    public class Callback : ICallback, IRequestCallback, IAuthCallback, IJsDialogCallback, IBeforeDownloadCallback, IResourceReadCallback
    {
        public bool Continued { get; private set; }
        public object[] Arguments { get; private set; }
        public bool IsDisposed { get; private set; }
        public bool Cancelled { get; private set; }

        private void Record(params object[] arguments)
        {
            Arguments = arguments;
            Continued = true;
        }

        public void Continue() => Record();
        public void Continue(bool allow) => Record(allow);
        public void Continue(string username, string password) => Record(username, password);
        public void Continue(string downloadPath, bool showDialog) => Record(downloadPath, showDialog);
        public void Cancel() => Cancelled = true;
        public void Dispose() => IsDisposed = true;
    }
}
