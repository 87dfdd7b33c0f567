/*
 * Tests the two browser containers. A WinForms-hosted browser must keep its control's size, take
 * screenshots at that size and refuse to create a second browser. An offscreen browser must take
 * OffscreenBrowser.DefaultSize, answer page dialogs itself and log each one it suppresses as a
 * warning. xUnit builds a new instance for each test, so TestHost.Start runs before every test.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using CefSharp;
using Utilities;
using Xunit;

namespace CefSharpServer.Tests
{
    public class BrowserContainerTests
    {
        public BrowserContainerTests()
        {
            TestHost.Start();
        }

        [Fact]
        public void WinFormsBrowserTakesItsControlsSize()
        {
            using (var form = new Form())
            {
                var browser = new WinFormsBrowser { Size = new Size(300, 200) };
                form.Controls.Add(browser);
                form.Show();
                var scrapingBrowser = (ScrapingBrowser)browser.ScrapingBrowser;
                var initialize = scrapingBrowser.Initialize("helium://start", null);
                // The WinForms test waits by pumping through TestHost until the initialize task is
                // done, rather than blocking with Wait as the offscreen test does.
                TestHost.Pump(() => initialize.IsCompleted);

                Assert.Equal("helium://start", browser.ChromeBrowser.GetMainFrame().Url);
                // Setting the size has no effect here: the browser keeps its control's 300 by 200,
                // and the screenshot, a base64 image string, decodes to that size too.
                scrapingBrowser.BrowserSize = new Size(10, 10);
                Assert.Equal(new Size(300, 200), scrapingBrowser.BrowserSize);
                using (var image = Image.FromStream(new MemoryStream(Convert.FromBase64String(scrapingBrowser.JSObject.screenshot()))))
                    Assert.Equal(new Size(300, 200), image.Size);
                Assert.Throws<InvalidOperationException>(() => browser.CreateBrowser("helium://start", null));
            }
        }

        [Fact]
        public void OffscreenBrowserAnswersPageDialogsAndLogsWarnings()
        {
            using (var browser = new OffscreenBrowser(DummyBrowserContext.Instance))
            {
                var log = new List<(LogType, string)>();
                browser.ScrapingBrowser.Logged += (type, message) => log.Add((type, message));
                browser.ScrapingBrowser.Initialize("helium://start", null).Wait();
                Assert.Equal(OffscreenBrowser.DefaultSize, browser.BrowserSize);

                var callback = new Callback();
                var suppress = false;
                // The alert counts as handled, so the method returns true, and the callback
                // receives false; the beforeunload dialog below gets true instead, which lets the
                // page be left.
                Assert.True(browser.ChromeBrowser.JsDialogHandler.OnJSDialog(browser.ChromeBrowser, null, "helium://start", CefJsDialogType.Alert, "Hi", null, callback, ref suppress));
                Assert.Equal(new object[] { false }, callback.Arguments);

                callback = new Callback();
                Assert.True(browser.ChromeBrowser.JsDialogHandler.OnBeforeUnloadDialog(browser.ChromeBrowser, null, "Leave?", false, callback));
                Assert.Equal(new object[] { true }, callback.Arguments);
                Assert.Equal(new[] { (LogType.Warning, "Alert suppressed: Hi"), (LogType.Warning, "Unload warning suppressed.") }, log);
            }
        }
    }
}
