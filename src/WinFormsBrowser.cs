/*
 * Hosts one ChromiumWebBrowser inside a WinForms control for a scraping browser. CreateBrowser
 * must run first and only once; it builds the browser for the given start URL and optional request
 * context. InitializeBrowser then docks the browser into this control. It returns a task that
 * completes when CEF first reports the browser initialized.
 */
using CefSharp;
using CefSharp.WinForms;
using CefSharpShared;
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CefSharpServer
{
    public class WinFormsBrowser : Control, IBrowserContainer
    {
        public IScrapingBrowser ScrapingBrowser { get; }
        public ChromiumWebBrowser ChromeBrowser { get; private set; }
        public IBrowserContext BrowserContext => DummyBrowserContext.Instance;

        public Size BrowserSize
        {
            get { return ChromeBrowser.Size; }
            set { /* Borders are not required anyway. */ }
        }

        private readonly TaskCompletionSource<bool> InitializedTaskSource = new TaskCompletionSource<bool>();

        public WinFormsBrowser()
        {
            ScrapingBrowser = new ScrapingBrowser(this);
        }

        public IWebBrowser CreateBrowser(string blankUrl, RequestContext reqContext)
        {
            if (ChromeBrowser != null)
                throw new InvalidOperationException("Browser was already created.");

            ChromeBrowser = new ChromiumWebBrowser(blankUrl, null);
            if (reqContext != null)
                ChromeBrowser.RequestContext = reqContext;

            ChromeBrowser.IsBrowserInitializedChanged += ChromeBrowser_IsBrowserInitializedChanged;

            return ChromeBrowser;
        }

        private void ChromeBrowser_IsBrowserInitializedChanged(object sender, EventArgs e)
        {
            // The handler detaches itself after the first change, and TrySetResult makes any
            // second completion harmless.
            ChromeBrowser.IsBrowserInitializedChanged -= ChromeBrowser_IsBrowserInitializedChanged;
            InitializedTaskSource.TrySetResult(true);
        }

        public Task InitializeBrowser()
        {
            // Throws if CreateBrowser has not run, since ChromeBrowser is still null.
            ChromeBrowser.Dock = DockStyle.Fill;
            Controls.Add(ChromeBrowser);
            return InitializedTaskSource.Task;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // The browser is disposed after the base control, and is null if CreateBrowser was
            // never called.
            ChromeBrowser?.Dispose();
        }
    }
}
