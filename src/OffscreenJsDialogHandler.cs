/*
 * Answers JavaScript alert, confirm, prompt and before-unload requests itself, so the offscreen
 * browser shows no dialog and does not wait on one, and logs each suppression as a warning through
 * the container's scraping browser when one is set.
 */
using CefSharp;
using CefSharpShared;
using Utilities;

namespace CefSharpServer
{
    /// <summary>
    /// Javascript dialog handler (don't want no dialogs).
    /// </summary>
    public class OffscreenJsDialogHandler : IJsDialogHandler
    {
        /// <summary>
        /// Its ScrapingBrowser is read on each dialog, so logging uses whichever one is set at that
        /// moment.
        /// </summary>
        private readonly IBrowserContainer BrowserContainer;

        public OffscreenJsDialogHandler(IBrowserContainer browserContainer)
        {
            BrowserContainer = browserContainer;
        }

        public void OnDialogClosed(IWebBrowser browserControl, IBrowser browser)
        {
        }

        public bool OnBeforeUnloadDialog(IWebBrowser browserControl, IBrowser browser, string message, bool isReload, IJsDialogCallback callback)
        {
            // Continuing with true lets the unload or reload go ahead, and returning true marks
            // the dialog as handled.
            callback.Continue(true);

            var scrapingBrowser = BrowserContainer.ScrapingBrowser;
            if (scrapingBrowser != null)
                Logger.Log((IThreadLogger)scrapingBrowser, LogType.Warning, "Unload warning suppressed.");
            return true;
        }

        public bool OnJSDialog(IWebBrowser browserControl, IBrowser browser, string originUrl, CefJsDialogType dialogType, string messageText, string defaultPromptText, IJsDialogCallback callback, ref bool suppressMessage)
        {
            // Continuing with false dismisses the dialog as cancelled, so a confirm gets false; an
            // alert with text "hi" logs "Alert suppressed: hi".
            callback.Continue(false);

            var scrapingBrowser = BrowserContainer.ScrapingBrowser;
            if (scrapingBrowser != null)
                Logger.Log((IThreadLogger)scrapingBrowser, LogType.Warning, dialogType + " suppressed" + (messageText != null ? ": " + messageText : "."));
            return true;
        }

        public void OnResetDialogState(IWebBrowser browserControl, IBrowser browser)
        {
        }
    }
}
