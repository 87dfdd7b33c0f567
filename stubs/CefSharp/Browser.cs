// Stand-in for the Chromium browser engine wrapper: a browser of frames that fetches, draws and
// parses nothing and runs no script; it records the scripts and key events it is sent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CefSharp
{
    public interface IWebBrowser : IDisposable
    {
        event EventHandler<FrameLoadStartEventArgs> FrameLoadStart;
        event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;
        IRequestHandler RequestHandler { get; set; }
        ILifeSpanHandler LifeSpanHandler { get; set; }
        IContextMenuHandler MenuHandler { get; set; }
        ILoadHandler LoadHandler { get; set; }
        IJavascriptObjectRepository JavascriptObjectRepository { get; }
        IBrowser GetBrowser();
        void Load(string url);
    }

    public static class WebBrowserExtensions
    {
        public static IFrame GetMainFrame(this IWebBrowser browser)
        {
            return browser.GetBrowser().MainFrame;
        }
    }

    public interface IJavascriptObjectRepository
    {
        void Register(string name, object objectToBind);
    }

    public class JavascriptObjectRepository : IJavascriptObjectRepository
    {
        public Dictionary<string, object> Objects { get; } = new Dictionary<string, object>();

        public void Register(string name, object objectToBind)
        {
            Objects.Add(name, objectToBind);
        }
    }

    public interface IBrowser
    {
        IFrame MainFrame { get; }
        IFrame GetFrame(long identifier);
        List<long> GetFrameIdentifiers();
        IBrowserHost GetHost();
    }

    public interface IBrowserHost
    {
        void SendKeyEvent(KeyEvent keyEvent);
    }

    public interface IFrame
    {
        long Identifier { get; }
        string Name { get; }
        string Url { get; }
        bool IsValid { get; }
        bool IsDisposed { get; }
        IFrame Parent { get; }
        IBrowser Browser { get; }
        Task<JavascriptResponse> EvaluateScriptAsync(string script, TimeSpan? timeout = null);
    }

    public class Browser : IBrowser, IBrowserHost
    {
        private readonly List<Frame> Frames = new List<Frame>();
        public List<KeyEvent> KeyEvents { get; } = new List<KeyEvent>();
        public IFrame MainFrame => Frames[0];

        public Browser(string url)
        {
            AddFrame("", url, null);
        }

        public Frame AddFrame(string name, string url, IFrame parent)
        {
            var frame = new Frame(this, Frames.Count + 1, name, url, parent);
            Frames.Add(frame);
            return frame;
        }

        public IFrame GetFrame(long identifier)
        {
            return Frames.FirstOrDefault(f => f.Identifier == identifier);
        }

        public List<long> GetFrameIdentifiers()
        {
            return Frames.Select(f => f.Identifier).ToList();
        }

        public IBrowserHost GetHost()
        {
            return this;
        }

        public void SendKeyEvent(KeyEvent keyEvent)
        {
            // Key events are only recorded, under a lock on the list, unlike CefSharp, which
            // delivers them to the page.
            lock (KeyEvents)
                KeyEvents.Add(keyEvent);
        }
    }

    public class Frame : IFrame
    {
        public long Identifier { get; }
        public string Name { get; }
        public string Url { get; set; }
        public bool IsValid { get; set; } = true;
        public bool IsDisposed => !IsValid;
        public IFrame Parent { get; }
        public IBrowser Browser { get; }
        public List<string> Scripts { get; } = new List<string>();

        public Frame(IBrowser browser, long identifier, string name, string url, IFrame parent)
        {
            Browser = browser;
            Identifier = identifier;
            Name = name;
            Url = url;
            Parent = parent;
        }

        public Task<JavascriptResponse> EvaluateScriptAsync(string script, TimeSpan? timeout = null)
        {
            lock (Scripts)
                Scripts.Add(script);
            // Unlike CefSharp, which runs the script in this frame and returns its result, the
            // stub only records the script, ignores the timeout and answers with a failed
            // response.
            return Task.FromResult(new JavascriptResponse { Success = false, Message = "No script engine runs in the engine stand-in." });
        }
    }

    public interface IMenuModel
    {
        int Count { get; }
        void Clear();
        bool AddItem(CefMenuCommand commandId, string label);
        bool AddSeparator();
        bool SetEnabledAt(int index, bool enabled);
    }

    public class MenuModel : IMenuModel
    {
        /// <summary>
        /// A separator is an item without a label.
        /// </summary>
        public List<(CefMenuCommand Command, string Label, bool Enabled)> Items { get; } = new List<(CefMenuCommand, string, bool)>();
        public int Count => Items.Count;

        public void Clear()
        {
            Items.Clear();
        }

        public bool AddItem(CefMenuCommand commandId, string label)
        {
            Items.Add((commandId, label, true));
            return true;
        }

        public bool AddSeparator()
        {
            Items.Add((0, null, true));
            return true;
        }

        public bool SetEnabledAt(int index, bool enabled)
        {
            // An index outside the list throws ArgumentOutOfRangeException here, where CefSharp
            // returns false.
            Items[index] = (Items[index].Command, Items[index].Label, enabled);
            return true;
        }
    }
}
