// Stand-in for the Chromium browser engine wrapper: the WinForms and offscreen browser controls.
// Each keeps its address and handlers, creates a browser with one main frame and raises the load
// events of a navigation; no page is fetched or drawn.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CefSharp
{
    internal static class Navigation
    {
        /// <summary>
        /// Sets the main frame's url and tells the load handler and the frame load events of it.
        /// </summary>
        internal static void Load(IWebBrowser webBrowser, string url, Action<FrameLoadStartEventArgs> started, Action<FrameLoadEndEventArgs> ended)
        {
            // All navigation events are raised synchronously inside Load on the caller's thread,
            // where CefSharp raises them later from its own threads; no request handler is
            // consulted.
            var frame = (Frame)webBrowser.GetBrowser().MainFrame;
            frame.Url = url;
            webBrowser.LoadHandler?.OnLoadingStateChange(webBrowser, new LoadingStateChangedEventArgs(true));
            var start = new FrameLoadStartEventArgs(frame);
            webBrowser.LoadHandler?.OnFrameLoadStart(webBrowser, start);
            started(start);
            var end = new FrameLoadEndEventArgs(frame);
            webBrowser.LoadHandler?.OnFrameLoadEnd(webBrowser, end);
            ended(end);
            webBrowser.LoadHandler?.OnLoadingStateChange(webBrowser, new LoadingStateChangedEventArgs(false));
        }
    }
}

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        private Browser Browser;

        public string Address { get; private set; }
        public RequestContext RequestContext { get; set; }
        public IRequestHandler RequestHandler { get; set; }
        public ILifeSpanHandler LifeSpanHandler { get; set; }
        public IContextMenuHandler MenuHandler { get; set; }
        public ILoadHandler LoadHandler { get; set; }
        public IKeyboardHandler KeyboardHandler { get; set; }
        public IJavascriptObjectRepository JavascriptObjectRepository { get; } = new JavascriptObjectRepository();

        public event EventHandler IsBrowserInitializedChanged;
        public event EventHandler<AddressChangedEventArgs> AddressChanged;
        public event EventHandler<TitleChangedEventArgs> TitleChanged;
        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;
        public event EventHandler<FrameLoadStartEventArgs> FrameLoadStart;
        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        public ChromiumWebBrowser(string address, RequestContext requestContext = null)
        {
            Address = address;
            RequestContext = requestContext;
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (Browser == null)
            {
                Browser = new Browser(Address);
                // The browser is made and announced synchronously here, where CefSharp creates it
                // asynchronously and raises this event from another thread.
                IsBrowserInitializedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public IBrowser GetBrowser()
        {
            return Browser;
        }

        public void Load(string url)
        {
            Address = url;
            LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(true));
            Navigation.Load(this, url, e => FrameLoadStart?.Invoke(this, e), e => FrameLoadEnd?.Invoke(this, e));
            AddressChanged?.Invoke(this, new AddressChangedEventArgs(url));
            // The title reported is the url itself, since no page is parsed.
            TitleChanged?.Invoke(this, new TitleChangedEventArgs(url));
            LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(false));
        }
    }
}

namespace CefSharp.OffScreen
{
    public class ChromiumWebBrowser : IWebBrowser
    {
        private Browser Browser;

        public string Address { get; private set; }
        public RequestContext RequestContext { get; }
        public Size Size { get; set; }
        public bool IsBrowserInitialized => Browser != null;
        public IRequestHandler RequestHandler { get; set; }
        public ILifeSpanHandler LifeSpanHandler { get; set; }
        public IContextMenuHandler MenuHandler { get; set; }
        public ILoadHandler LoadHandler { get; set; }
        public IJsDialogHandler JsDialogHandler { get; set; }
        public IJavascriptObjectRepository JavascriptObjectRepository { get; } = new JavascriptObjectRepository();

        public event EventHandler BrowserInitialized;
        public event EventHandler<FrameLoadStartEventArgs> FrameLoadStart;
        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        public ChromiumWebBrowser(string address = "", IBrowserSettings browserSettings = null, RequestContext requestContext = null)
        {
            // Unlike CefSharp, whose offscreen constructor creates the browser by default, nothing
            // is created until CreateBrowser is called; browserSettings is ignored.
            Address = address;
            RequestContext = requestContext;
        }

        public void CreateBrowser()
        {
            Browser = new Browser(Address);
            BrowserInitialized?.Invoke(this, EventArgs.Empty);
        }

        public IBrowser GetBrowser()
        {
            return Browser;
        }

        public void Load(string url)
        {
            Address = url;
            Navigation.Load(this, url, e => FrameLoadStart?.Invoke(this, e), e => FrameLoadEnd?.Invoke(this, e));
        }

        /// <summary>
        /// Nothing is drawn, so the screenshot is a blank bitmap of the browser's size.
        /// </summary>
        public Bitmap ScreenshotOrNull()
        {
            return new Bitmap(Size.Width, Size.Height);
        }

        /// <summary>
        /// Nothing is released or closed, unlike CefSharp; the browser stays reachable after
        /// disposal.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
