/*
 * Load handler whose four callbacks ignore frame starts, frame ends, load errors and loading-state
 * changes.
 */
using CefSharp;

namespace CefSharpServer
{
    public class LoadHandler : ILoadHandler
    {
        public void OnFrameLoadStart(IWebBrowser browserControl, FrameLoadStartEventArgs frameLoadStartArgs)
        {
        }

        public void OnFrameLoadEnd(IWebBrowser browserControl, FrameLoadEndEventArgs frameLoadEndArgs)
        {
        }

        /// <summary>
        /// Errors are dropped, so a failed load is not reported through this handler.
        /// </summary>
        public void OnLoadError(IWebBrowser browserControl, LoadErrorEventArgs loadErrorArgs)
        {
        }

        public void OnLoadingStateChange(IWebBrowser browserControl, LoadingStateChangedEventArgs loadingStateChangedArgs)
        {
        }
    }
}
