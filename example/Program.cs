using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CefSharp;
using CefSharpServer;
using CefSharpServer.Utils;
using CefSharpShared.Utils;
using Stubs;

namespace Example
{
    /// <summary>
    /// A host of the library: a window with a FullBrowser and a headless OffscreenBrowser, both
    /// serving the helium scheme, each printing its log lines. Start it with "-url=&lt;url&gt;" to
    /// open another page than the start page.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            var url = new Arguments(args)["url"] ?? "helium://start";

            var feed = new ChromeVersionFeed(new Dictionary<string, Dictionary<string, string>> { ["win64"] = new Dictionary<string, string> { ["stable"] = "120.0.6099.71" } });
            // The browser version feed is served on this machine.
            ChromeVersion.CHROME_VERSION_URL = feed.Url + "/all.json";

            using (feed)
            using (var offscreen = new OffscreenBrowser(DummyBrowserContext.Instance))
            {
                var requestContext = new RequestContext();
                new SchemeHandlerFactory().Register(requestContext);

                var form = new Form { Text = "Example", Size = new Size(1024, 768) };
                var browser = new FullBrowser { Dock = DockStyle.Fill, HasProject = true };
                form.Controls.Add(browser);

                browser.ScrapingBrowser.Logged += (type, message) => Console.WriteLine($"FullBrowser {type}: {message}");
                offscreen.ScrapingBrowser.Logged += (type, message) => Console.WriteLine($"OffscreenBrowser {type}: {message}");

                form.Load += async (sender, e) =>
                {
                    await browser.ScrapingBrowser.Initialize(url, requestContext);
                    await offscreen.ScrapingBrowser.Initialize(url, requestContext);
                    Console.WriteLine($"Both browsers are initialized on {url}.");
                };

                Application.Run(form);
            }
        }
    }
}
