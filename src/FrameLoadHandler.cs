/*
 * Tracks which frames of a browser are loading, using its frame load start and end events. Both
 * handlers update the count and URL set under one lock and raise LoadingFramesChanged on every
 * event. IsLoading follows the count, and LoadingStateChanged fires only when the count crosses
 * between zero and nonzero.
 */
using System;
using System.Collections.Immutable;
using CefSharp;

namespace CefSharpServer
{
    public class FrameLoadHandler
    {
        private readonly IWebBrowser WebBrowser;

        /// <summary>
        /// Kept apart from the set because frames with the same URL share one set entry. With two
        /// such frames loading, the count is 2; when one ends, the URL leaves the set but the count
        /// of 1 keeps IsLoading true.
        /// </summary>
        private int FrameLoadingCount;
        public event EventHandler LoadingFramesChanged;
        public event EventHandler LoadingStateChanged;

        private bool _IsLoading = false;
        public bool IsLoading
        {
            get { return _IsLoading; }
            // An outside setter can force the state, but the next load event recomputes it from
            // the count.
            set { SetIsLoading(value); }
        }

        private readonly object Locker = new object();
        /// <summary>
        /// Replaced with a new immutable set on each change, so a reader holding the old reference
        /// sees a stable snapshot.
        /// </summary>
        public IImmutableSet<string> LoadingFrames = ImmutableHashSet.Create<string>();

        public FrameLoadHandler(IWebBrowser webBrowser)
        {
            WebBrowser = webBrowser;
            WebBrowser.FrameLoadStart += WebBrowser_FrameLoadStart;
            WebBrowser.FrameLoadEnd += WebBrowser_FrameLoadEnd;
        }

        private void SetIsLoading(bool value)
        {
            if (_IsLoading != value)
            {
                _IsLoading = value;
                // Called inside the lock, so handlers run while the lock is held.
                LoadingStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void UpdateIsLoading()
        {
            IsLoading = FrameLoadingCount > 0;
        }

        private void WebBrowser_FrameLoadStart(object sender, FrameLoadStartEventArgs e)
        {
            lock (Locker)
            {
                LoadingFrames = LoadingFrames.Add(e.Url);
                FrameLoadingCount++;
                UpdateIsLoading();
                LoadingFramesChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void WebBrowser_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            lock (Locker)
            {
                LoadingFrames = LoadingFrames.Remove(e.Url);
                FrameLoadingCount--;
                UpdateIsLoading();
                LoadingFramesChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
