/*
 * Decides what a script popup does, according to PopupAction; the other lifespan callbacks do
 * nothing.
 */
using CefSharp;
using CefSharpShared;
using System;

namespace CefSharpServer
{
    public class LifeSpanHandler : ILifeSpanHandler
    {
        /// <summary>
        /// Any value besides RedirectSameWindow and Block lets the popup open.
        /// </summary>
        public PopupBehavior PopupAction { get; set; }
        /// <summary>
        /// Receives the popup's target URL under RedirectSameWindow; if it is null, the popup is
        /// still suppressed and nothing loads.
        /// </summary>
        public Action<string> LoadPage;

        /// <summary>
        /// Called when a new browser window is created via Javascript using `Window.Open`.
        /// https://developer.mozilla.org/en-US/docs/Web/API/Window/open
        /// Depending on PopupAction, the popup is loaded in the calling window, suppressed or allowed.
        /// </summary>
        /// <param name="browserControl">the browser control</param>
        /// <param name="browser">the browser object</param>
        /// <param name="targetUrl">the url to be opened in the new window</param>
        /// <param name="popupFeatures">additional information about the new popup window</param>
        /// <param name="windowInfo">information used when creating the new window</param>
        /// <param name="browserSettings">the settings to use when opening the popup</param>
        /// <param name="noJavascriptAccess">whether the new window can be scripted or not</param>
        /// <returns>
        /// return true to SUPPRESS CefSharp from opening the popup, false to allow opening the popup (default).
        /// </returns>
        public bool OnBeforePopup(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition,
            bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser)
        {
            // No replacement browser is supplied on any branch.
            newBrowser = null;

            switch (PopupAction)
            {
                case PopupBehavior.RedirectSameWindow:
                    // Loads the target in the calling browser, then returns true so no second
                    // window opens.
                    LoadPage?.Invoke(targetUrl);
                    return true;
                case PopupBehavior.Block:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returning false lets the normal close go ahead.
        /// </summary>
        public bool DoClose(IWebBrowser browserControl, IBrowser browser)
        {
            return false;
        }

        public void OnAfterCreated(IWebBrowser browserControl, IBrowser browser)
        {
        }

        public void OnBeforeClose(IWebBrowser browserControl, IBrowser browser)
        {
        }
    }
}
