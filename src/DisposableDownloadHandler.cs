/*
 * The target name is chosen when the download starts and checked when it stops. Success is
 * reported only if a name was chosen and the item reports complete. Every outcome is set with
 * TrySet calls, so only the first one reaches the task and later updates are ignored.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using CefSharp;
using Utilities;

namespace CefSharpServer
{
    /// <summary>
    /// Serves one download. It reports the file name through the completion source once the
    /// download completes, and an error if it stops short of that.
    /// </summary>
    public class DisposableDownloadHandler : IDownloadHandler
    {
        /// <summary>
        /// Stays null until OnBeforeDownload has picked a name; OnDownloadUpdated treats null as a
        /// failure.
        /// </summary>
        private string DownloadedFileName = null;

        private readonly string DownloadFolder;
        private readonly string FileName;
        private readonly TaskCompletionSource<string> CompletionSource;

        public DisposableDownloadHandler(string downloadFolder, string fileName, TaskCompletionSource<string> completionSource)
        {
            DownloadFolder = downloadFolder;
            FileName = fileName;
            CompletionSource = completionSource;
        }

        public void OnBeforeDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback)
        {
            // A callback that is already disposed can't be continued, so the download is left
            // alone.
            if (callback.IsDisposed == false)
            {
                // Disposing the callback here covers both the continued path and the failure path.
                using (callback)
                {
                    try
                    {
                        // A null or empty requested name falls back to the name the browser
                        // suggests.
                        DownloadedFileName = string.IsNullOrEmpty(FileName) ? downloadItem.SuggestedFileName : FileName;
                        // A numbered free name is used, so existing files are never overwritten.
                        var path = FileUtils.CreateNextAvailableFile(Path.Combine(DownloadFolder, DownloadedFileName));
                        // The created file may carry a different name from the requested one, and
                        // the caller gets that actual name.
                        DownloadedFileName = Path.GetFileName(path);
                        callback.Continue(path, showDialog: false);
                    }
                    catch (Exception e)
                    {
                        // Continue is never called here, and the failed task can't be overridden
                        // by later updates.
                        CompletionSource.TrySetException(e);
                    }
                }
            }
        }

        public void OnDownloadUpdated(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IDownloadItemCallback callback)
        {
            // Progress updates are ignored; only the update after the download stops decides the
            // outcome.
            if (downloadItem.IsInProgress == false)
            {
                if (DownloadedFileName == null)
                {
                    CompletionSource.TrySetException(new Exception("Downloaded file has no name."));
                    return;
                }
                // A download that stopped without completing, such as a cancelled one, counts as a
                // failure.
                if (downloadItem.IsComplete == false)
                {
                    CompletionSource.TrySetException(new Exception("Download did not complete."));
                    return;
                }
                CompletionSource.TrySetResult(DownloadedFileName);
            }
        }
    }
}
