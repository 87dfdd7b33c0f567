/*
 * Owns one offscreen Chromium browser for a browser context, with a ScrapingBrowser wrapper built
 * in the constructor. Calls must come in order: CreateBrowser once to build the control, then
 * InitializeBrowser to create the native browser, set the 1024 by 768 size and attach the dialog
 * handler. Its task completes on the first BrowserInitialized event seen once IsBrowserInitialized
 * is true. BrowserSize and InitializeBrowser need CreateBrowser first, since ChromeBrowser is null
 * until then.
 */
using CefSharp;
using CefSharp.OffScreen;
using CefSharpShared;
using System;
using System.Drawing;
using System.Threading.Tasks;

namespace CefSharpServer
{
    public class OffscreenBrowser : IBrowserContainer, IDisposable
    {
        public readonly static Size DefaultSize = new Size(1024, 768);

        public IScrapingBrowser ScrapingBrowser { get; }
        public ChromiumWebBrowser ChromeBrowser { get; private set; }
        public Size BrowserSize { get { return ChromeBrowser.Size; } set { ChromeBrowser.Size = value; } }
        public IBrowserContext BrowserContext { get; }

        public OffscreenBrowser(IBrowserContext browserContext)
        {
            this.BrowserContext = browserContext;
            ScrapingBrowser = new ScrapingBrowser(this);
        }

        public IWebBrowser CreateBrowser(string blankUrl, RequestContext reqContext)
        {
            // A second call throws, so each instance has one control.
            if (ChromeBrowser != null)
                throw new InvalidOperationException("Browser was already created.");

            ChromeBrowser = new ChromiumWebBrowser(blankUrl, null, reqContext);
            ChromeBrowser.BrowserInitialized += ChromeBrowser_BrowserInitialized;

            return ChromeBrowser;
        }

        private void ChromeBrowser_BrowserInitialized(object sender, EventArgs e)
        {
            // Completes only once the browser reports it is initialized, then unsubscribes so
            // later events are ignored.
            if (ChromeBrowser.IsBrowserInitialized)
            {
                ChromeBrowser.BrowserInitialized -= ChromeBrowser_BrowserInitialized;
                InitializedTaskSource.TrySetResult(true);
            }
        }

        public Task InitializeBrowser()
        {
            ChromeBrowser.CreateBrowser();
            ChromeBrowser.Size = DefaultSize;
            ChromeBrowser.JsDialogHandler = new OffscreenJsDialogHandler(this);

            return InitializedTaskSource.Task;
        }

        /// <summary>
        /// Never faulted or cancelled here, so InitializeBrowser's task keeps waiting if
        /// initialization never happens.
        /// </summary>
        private readonly TaskCompletionSource<bool> InitializedTaskSource = new TaskCompletionSource<bool>();

        public void Dispose()
        {
            // Does nothing when CreateBrowser was never called.
            ChromeBrowser?.Dispose();
        }
    }
}
