using System;
using System.Drawing;
using System.Threading.Tasks;
using CefSharp;
using Utilities;

namespace CefSharpShared
{
    /// <summary>
    /// What a host calls on a browser container's scraping browser.
    /// </summary>
    public interface IScrapingBrowser
    {
        /// <summary>
        /// Raised for each line the browser logs.
        /// </summary>
        event Action<LogType, string> Logged;

        Task Initialize(string blankUrl, RequestContext reqContext);
    }

    public interface IBitmapContainer : IDisposable
    {
        Bitmap Bitmap { get; }
    }

    public enum PopupBehavior
    {
        Allow,
        Block,
        RedirectSameWindow
    }

    public enum ImageHandling
    {
        Allow,
        Block,
        ReplaceWithPixel
    }

    /// <summary>
    /// What a script run answers.
    /// </summary>
    public class JavaScriptResult
    {
        public bool Success { get; }
        public string Message { get; }
        public object Result { get; }

        public JavaScriptResult(bool success, string message, object result)
        {
            Success = success;
            Message = message;
            Result = result;
        }
    }
}
