/*
 * Exercises the handlers a ScrapingBrowser installs on an offscreen browser, calling the CefSharp
 * handler interfaces directly with stub requests, responses and callbacks. Each test builds a
 * fresh browser, initialized on the start page. Every message it logs is collected in Log, so
 * assertions can read the messages in order. Covered are popup handling, LoadingHandler idle
 * tracking and timeouts, frame load tracking, and request tracking, blocking and image
 * replacement. Certificate and proxy answers and context menus built from subscribers' items are
 * covered too.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CefSharp;
using CefSharpShared;
using CefSharpShared.Utils;
using Utilities;
using Xunit;

namespace CefSharpServer.Tests
{
    public class HandlerTests : IDisposable
    {
        private readonly OffscreenBrowser Container;
        private readonly ScrapingBrowser Browser;
        /// <summary>
        /// Filled by the Logged event in logging order; the indexes used in assertions depend on
        /// that order.
        /// </summary>
        private readonly List<(LogType Type, string Message)> Log = new List<(LogType, string)>();
        private IWebBrowser WebBrowser => Container.ChromeBrowser;

        public HandlerTests()
        {
            TestHost.Start();
            Container = new OffscreenBrowser(DummyBrowserContext.Instance);
            Browser = (ScrapingBrowser)Container.ScrapingBrowser;
            Browser.Logged += (type, message) => Log.Add((type, message));
            Browser.Initialize("helium://start", null).Wait();
        }

        public void Dispose()
        {
            Container.Dispose();
        }

        /// <summary>
        /// Sets the popup behaviour, then calls OnBeforePopup as the engine would. A true result
        /// cancels the popup and false lets it open.
        /// </summary>
        private bool Popup(PopupBehavior behavior, string url)
        {
            Browser.LifeSpanHandler.PopupAction = behavior;
            var noJavascriptAccess = false;
            return WebBrowser.LifeSpanHandler.OnBeforePopup(WebBrowser, null, null, url, null, WindowOpenDisposition.NewPopup, true, null, null, null, ref noJavascriptAccess, out _);
        }

        [Fact]
        public void PopupsAreAllowedBlockedOrRedirected()
        {
            // Allow leaves the popup to the engine. Block cancels it and the main frame stays on
            // the start page. RedirectSameWindow cancels it and loads its URL in the main frame
            // instead.
            Assert.False(Popup(PopupBehavior.Allow, "helium://allowed"));
            Assert.True(Popup(PopupBehavior.Block, "helium://blocked"));
            Assert.Equal("helium://start", WebBrowser.GetMainFrame().Url);
            Assert.True(Popup(PopupBehavior.RedirectSameWindow, "helium://redirected"));
            Assert.Equal("helium://redirected", WebBrowser.GetMainFrame().Url);
        }

        [Fact]
        public void LoadingHandlerIsBusyWhileRequestsLive()
        {
            var handler = new LoadingHandler();
            var changes = new List<bool>();
            handler.IdleChanged += (s, e) => changes.Add(e.IsIdle);
            var ranWhenIdle = false;

            // PreventIdle returns a disposable, and the handler stays busy until it is disposed.
            // The timeout here is zero; the next test uses 50 to show expiry.
            var request = handler.PreventIdle(0, new RequestExcuse("load"));
            handler.DoWhenIdle(() => ranWhenIdle = true);
            var wait = handler.WaitForIdle();
            // Neither the queued action nor the wait task may finish while the request is held.
            Assert.False(ranWhenIdle || wait.IsCompleted);
            // Disposing the only request makes the handler idle. That runs the queued action and
            // completes the earlier wait with Complete; a wait started while already idle returns
            // NoWait at once.
            request.Dispose();
            Assert.True(ranWhenIdle);
            Assert.Equal(WaitResult.Complete, wait.Result);
            Assert.Equal(WaitResult.NoWait, handler.WaitForIdle().Result);
            // IdleChanged fired twice: busy when the request started, idle when it ended.
            Assert.Equal(new[] { false, true }, changes);
            // Worked values: a timeout of 0 gives an emergency timeout of 300000, and 1000 gives
            // 31000.
            Assert.Equal((300000, 31000), (LoadingHandler.GetEmergencyTimeout(0), LoadingHandler.GetEmergencyTimeout(1000)));
        }

        [Fact]
        public void LoadingHandlerRequestTimesOut()
        {
            var handler = new LoadingHandler();
            string timedOut = null;
            handler.RequestTimeout += (s, text) => timedOut = text;

            // Nothing disposes this request. Pumping until idle shows that expiry raises
            // RequestTimeout with the excuse text and removes the request from RequestsInfo.
            handler.PreventIdle(50, new RequestExcuse("slow"));
            Assert.Single(handler.RequestsInfo);
            TestHost.Pump(() => handler.IsIdle);
            Assert.Equal("slow", timedOut);
            Assert.Empty(handler.RequestsInfo);
        }

        [Fact]
        public void FrameLoadHandlerTracksLoadingFrames()
        {
            var seen = new List<(string[], bool)>();
            // Records a snapshot of the loading frame URLs and of IsLoading at each change.
            Browser.FrameLoadHandler.LoadingFramesChanged += (s, e) => seen.Add((Browser.FrameLoadHandler.LoadingFrames.ToArray(), Browser.FrameLoadHandler.IsLoading));

            WebBrowser.Load("helium://start/page");
            // A load gives exactly two changes: the frame listed while loading, then an empty list
            // and not loading.
            Assert.Equal(new[] { (new[] { "helium://start/page" }, true), (new string[0], false) }, seen);
        }

        /// <summary>
        /// Follows the engine's call order: GetResourceRequestHandler for the request, then
        /// OnBeforeResourceLoad on the returned handler. The request is returned so tests can see
        /// the headers or URL the handler set.
        /// </summary>
        private (IResourceRequestHandler Handler, Request Request, CefReturnValue Result) BeforeLoad(string url, ResourceType type = ResourceType.MainFrame, ulong identifier = 1)
        {
            var disableDefaultHandling = false;
            var request = new Request { Url = url, Identifier = identifier, ResourceType = type };
            var handler = WebBrowser.RequestHandler.GetResourceRequestHandler(WebBrowser, null, null, request, true, false, null, ref disableDefaultHandling);
            return (handler, request, handler.OnBeforeResourceLoad(WebBrowser, null, null, request, null));
        }

        [Fact]
        public void RequestHandlerTracksPendingRequests()
        {
            Browser.RequestHandler.LogRequests = true;
            // A long-request threshold of 1, together with the 20 sleep below, makes the completed
            // request count as long.
            Browser.RequestHandler.LongRequestTime = 1;
            var (handler, request, result) = BeforeLoad("https://example.com/");
            Assert.Equal(CefReturnValue.Continue, result);
            // The handler sets the outgoing User-Agent header to its configured value.
            Assert.Equal(Browser.RequestHandler.UserAgent, request.Headers["User-Agent"]);
            Assert.True(Browser.RequestHandler.IsLoading);
            Assert.False(Browser.LoadingHandler.IsIdle);

            Thread.Sleep(20);
            // Completing the only pending request returns the loading handler to idle. With
            // LogRequests on, it logs a line ending in status, MIME type and URL, followed by a
            // warning for the long request.
            handler.OnResourceLoadComplete(WebBrowser, null, null, request, new Response { StatusCode = 200, MimeType = "text/html" }, UrlRequestStatus.Success, 10);
            Assert.True(Browser.LoadingHandler.IsIdle);
            Assert.EndsWith("| 200 | text/html | https://example.com/", Log[0].Message);
            Assert.StartsWith("Long request (", Log[1].Message);
            Assert.Equal(LogType.Warning, Log[1].Type);
        }

        [Fact]
        public void RequestHandlerBlocksAndReplacesRequests()
        {
            // The pattern matches the subdomain host, so that main-frame request is cancelled. A
            // Ping request to the bare host continues, and neither request leaves the handler
            // loading.
            Browser.RequestHandler.BlockList = new[] { new UrlPattern("https://*.ads.example/*") }.ToCountable();
            Assert.Equal(CefReturnValue.Cancel, BeforeLoad("https://x.ads.example/banner.js").Result);
            Assert.Equal(CefReturnValue.Continue, BeforeLoad("https://ads.example/", ResourceType.Ping).Result);
            Assert.False(Browser.RequestHandler.IsLoading);

            // Block cancels outside images but lets the helium pixel through. ReplaceWithPixel
            // continues the request after rewriting its URL to that pixel.
            Browser.RequestHandler.ImageHandling = ImageHandling.Block;
            Assert.Equal(CefReturnValue.Cancel, BeforeLoad("https://example.com/a.png", ResourceType.Image).Result);
            Assert.Equal(CefReturnValue.Continue, BeforeLoad("helium://pixel", ResourceType.Image).Result);
            Browser.RequestHandler.ImageHandling = ImageHandling.ReplaceWithPixel;
            var replaced = BeforeLoad("https://example.com/a.png", ResourceType.Image);
            Assert.Equal((CefReturnValue.Continue, "helium://pixel"), (replaced.Result, replaced.Request.Url));

            // With a crawl scheme factory set, an https request with no crawl mapping is
            // cancelled.
            Browser.RequestHandler.SchemeHandler = new CrawlSchemeHandlerFactory();
            Assert.Equal(CefReturnValue.Cancel, BeforeLoad("https://example.com/").Result);
        }

        [Fact]
        public void RequestHandlerAnswersCertificateErrorsAndProxyCredentials()
        {
            var callback = new Callback();
            // A false result lets the engine cancel the request. Once IgnoreCertificateErrors is
            // set, the handler returns true and continues the callback with true.
            Assert.False(WebBrowser.RequestHandler.OnCertificateError(WebBrowser, null, CefErrorCode.CertAuthorityInvalid, "https://example.com/", null, callback));
            Browser.RequestHandler.IgnoreCertificateErrors = true;
            Assert.True(WebBrowser.RequestHandler.OnCertificateError(WebBrowser, null, CefErrorCode.CertAuthorityInvalid, "https://example.com/", null, callback));
            Assert.Equal(new object[] { true }, callback.Arguments);

            // Credentials are given only for a challenge from the proxy at the configured host and
            // port, and the callback then receives the user name and password.
            Browser.RequestHandler.ProxyInfo = new ProxyInfo("http://127.0.0.1:3128", "user", "secret");
            Assert.False(WebBrowser.RequestHandler.GetAuthCredentials(WebBrowser, null, "https://example.com/", false, "example.com", 443, null, "basic", callback));
            Assert.True(WebBrowser.RequestHandler.GetAuthCredentials(WebBrowser, null, "https://example.com/", true, "127.0.0.1", 3128, null, "basic", callback));
            Assert.Equal(new object[] { "user", "secret" }, callback.Arguments);
        }

        [Fact]
        public void ContextMenuRunsTheSubscribersActions()
        {
            var ran = 0;
            var model = new MenuModel();
            model.AddItem(CefMenuCommand.Back, "Back");
            WebBrowser.MenuHandler.OnBeforeContextMenu(WebBrowser, null, null, null, model);
            // With no subscribers the model keeps its existing item unchanged.
            Assert.Equal(new[] { (CefMenuCommand.Back, "Back", true) }, model.Items);

            Browser.ContextMenuHandler.RunMenu += (s, e) => e.Items.AddRange(new[]
            {
                new ContextMenuItem(new ContextMenuItemData("Run", new Action(() => ran++))),
                new ContextMenuItem(null),
                new ContextMenuItem(new ContextMenuItemData("Copy", CefMenuCommand.Copy, false)),
            });
            // Subscribers' items replace the model's contents. An action item gets the first user
            // command id, and a null item becomes an entry with id 0 and no label. A built-in
            // command keeps its id and its false flag.
            WebBrowser.MenuHandler.OnBeforeContextMenu(WebBrowser, null, null, null, model);
            Assert.Equal(new[] { (CefMenuCommand.UserFirst, "Run", true), (0, null, true), (CefMenuCommand.Copy, "Copy", false) }, model.Items);

            // A user command runs its action and reports it handled; a built-in command returns
            // false, leaving it to the engine.
            Assert.True(WebBrowser.MenuHandler.OnContextMenuCommand(WebBrowser, null, null, null, CefMenuCommand.UserFirst, CefEventFlags.None));
            Assert.False(WebBrowser.MenuHandler.OnContextMenuCommand(WebBrowser, null, null, null, CefMenuCommand.Copy, CefEventFlags.None));
            Assert.Equal(1, ran);
        }
    }
}
