/*
 * Tests the JSObject that pages call into, on an offscreen browser whose context is a
 * TestEvaluator. Calls that answer a page asynchronously do so by running a promise accept or
 * reject script in the frame, so tests wait for that exact script on the stub frame. Covered are
 * browser size and screenshots, idle holds, promise waits, lambda evaluation and browser holds.
 * Shared storage, unique ids, the user agent, log levels and key presses are covered too.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CefSharp;
using Utilities;
using Xunit;

namespace CefSharpServer.Tests
{
    public class JSObjectTests : IDisposable
    {
        private readonly OffscreenBrowser Container;
        private readonly ScrapingBrowser Browser;
        private readonly JSObject JS;
        private readonly List<(LogType Type, string Message)> Log = new List<(LogType, string)>();
        private readonly TestEvaluator Evaluator = new TestEvaluator();

        private Frame MainFrame => (Frame)Container.ChromeBrowser.GetMainFrame();

        /// <summary>
        /// Serves as both browser context and lambda evaluator. Evaluation wraps the code in
        /// quotes, and "fail" throws an AggregateException whose inner message is what the page
        /// receives. Holds counts hold and release calls.
        /// </summary>
        private class TestEvaluator : ILambdaEvaluator, IBrowserContext
        {
            public int Holds;
            public ILambdaEvaluator LambdaEvaluator => this;
            public string Evaluate(string code) => code == "fail" ? throw new AggregateException(new Exception("Failed.")) : "\"" + code + "\"";
            /// <summary>
            /// The pre-increment makes the first hold return true.
            /// </summary>
            public bool HoldBrowsers() => ++Holds > 0;
            public void ReleaseBrowsers() => Holds--;
            public bool MustQuit() => true;
        }

        public JSObjectTests()
        {
            TestHost.Start();
            Container = new OffscreenBrowser(Evaluator);
            Browser = (ScrapingBrowser)Container.ScrapingBrowser;
            Browser.Logged += (type, message) => Log.Add((type, message));
            Browser.Initialize("helium://start", null).Wait();
            JS = Browser.JSObject;
        }

        public void Dispose()
        {
            Container.Dispose();
        }

        private void WaitForScript(Frame frame, string script)
        {
            // Pumps messages until the exact script has been run in the frame.
            TestHost.Pump(() => frame.Scripts.ToList().Contains(script));
        }

        [Fact]
        public void SizeAndScreenshot()
        {
            Assert.Equal(new object[] { 1024, 768 }, JS.getBrowserSize());
            // Size values may be int or double; an array holding a single value throws
            // ArgumentException.
            JS.setBrowserSize(new object[] { 800, 600.0 });
            Assert.Equal(new Size(800, 600), Container.BrowserSize);
            Assert.Throws<ArgumentException>(() => JS.setBrowserSize(new object[] { 800 }));

            // The screenshot is base64 image data at the size just set.
            using (var image = Image.FromStream(new MemoryStream(Convert.FromBase64String(JS.screenshot()))))
                Assert.Equal(new Size(800, 600), image.Size);
        }

        [Fact]
        public void PreventIdleKeepsTheBrowserBusyUntilAllowed()
        {
            // Holds the loading handler busy for the page. The excuse text gets a "JSObject: "
            // prefix, and allowIdle with the returned id releases the hold.
            var id = JS.preventIdle(0, "animation");
            Assert.False(Browser.LoadingHandler.IsIdle);
            Assert.Equal("JSObject: animation", Browser.LoadingHandler.LatestExcuse.Text);

            JS.allowIdle(id);
            Assert.True(Browser.LoadingHandler.IsIdle);
        }

        [Fact]
        public void PromisesResolveAndFail()
        {
            using (var resolved = JS.CreatePromise())
            using (var failed = JS.CreatePromise())
            {
                // Each wait is tied to a promise id and a frame. Setting or failing the response
                // completes the task with a value or an error message, and an id with no promise
                // throws ArgumentException.
                var resolvedTask = JS.WaitForAsyncResponse(resolved.Id, MainFrame.Identifier, 1, CancellationToken.None);
                var failedTask = JS.WaitForAsyncResponse(failed.Id, MainFrame.Identifier, 1, CancellationToken.None);
                JS.setAsyncResponse(resolved.Id, "done");
                JS.failAsyncResponse(failed.Id, "broken");

                Assert.Equal("done", resolvedTask.Result.Value);
                Assert.Equal("broken", failedTask.Result.Error.Message);
            }
            Assert.Throws<ArgumentException>(() => JS.WaitForAsyncResponse(1000, MainFrame.Identifier, 1, CancellationToken.None).GetAwaiter().GetResult());
        }

        [Fact]
        public void EvaluateGoesThroughTheLambdaEvaluator()
        {
            // The result goes back as a promise accept with the evaluator's output inserted as is,
            // here the quoted string. A thrown AggregateException gives a reject with the inner
            // message.
            JS.evaluate(MainFrame.Identifier, 7, "code");
            WaitForScript(MainFrame, "window.___global.promises.accept(7, \"code\")");
            JS.evaluate(MainFrame.Identifier, 8, "fail");
            WaitForScript(MainFrame, "window.___global.promises.reject(8, \"Failed.\")");

            // Hold and release pass through to the context, leaving its count at zero.
            Assert.True(JS.holdBrowsers());
            JS.releaseBrowsers();
            Assert.Equal(0, Evaluator.Holds);
            Assert.True(JS.mustQuit());
        }

        [Fact]
        public void EvaluateWithoutLambdaEvaluatorRejects()
        {
            // With DummyBrowserContext, evaluate rejects with a fixed message, and holdBrowsers
            // and mustQuit both return false.
            using (var container = new OffscreenBrowser(DummyBrowserContext.Instance))
            {
                var browser = (ScrapingBrowser)container.ScrapingBrowser;
                browser.Initialize("helium://start", null).Wait();
                var frame = (Frame)container.ChromeBrowser.GetMainFrame();

                browser.JSObject.evaluate(frame.Identifier, 3, "code");
                WaitForScript(frame, "window.___global.promises.reject(3, \"There is no lambda evaluator\")");
                Assert.False(browser.JSObject.holdBrowsers());
                Assert.False(browser.JSObject.mustQuit());
            }
        }

        [Fact]
        public void StorageIdsUserAgentAndLog()
        {
            using (var other = new OffscreenBrowser(DummyBrowserContext.Instance))
            {
                // Storage set through one browser's JSObject is read back through another
                // browser's, so it is shared across browsers.
                JS.setGlobalStorage("shared");
                Assert.Equal("shared", ((ScrapingBrowser)other.ScrapingBrowser).JSObject.getGlobalStorage());
            }

            // Each call returns a larger id than the one before.
            Assert.True(JS.generateUniqueId() < JS.generateUniqueId());
            Assert.StartsWith("Mozilla/5.0 (Windows NT 10.0; Win64; x64)", JS.getUserAgent());
            Assert.Equal(JS.getUserAgent(), Browser.RequestHandler.UserAgent);

            // A log level that is not a LogType value is logged as Debug.
            JS.log("careful", (int)LogType.Warning, false);
            JS.log("unknown", 99, false);
            Assert.Equal(new[] { (LogType.Warning, "careful"), (LogType.Debug, "unknown") }, Log);
        }

        [Fact]
        public void PressKeyFocusesTheFrameAndSendsTheKey()
        {
            // Runs window.focus() in the frame, then sends raw key down, char and key up events to
            // the browser; for Keys.A these carry 65, 'a' and 65.
            JS.pressKey(MainFrame.Identifier, (int)Keys.A);

            WaitForScript(MainFrame, "window.focus();");
            var keyEvents = ((CefSharp.Browser)Container.ChromeBrowser.GetBrowser()).KeyEvents;
            Assert.Equal(new[] { (KeyEventType.RawKeyDown, 65), (KeyEventType.Char, 'a'), (KeyEventType.KeyUp, 65) }, keyEvents.Select(e => (e.Type, e.WindowsKeyCode)));
        }
    }
}
