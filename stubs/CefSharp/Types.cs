// Stand-in for the Chromium browser engine wrapper: the data types, enums and event arguments
// that pass between the engine and the project.
using System;
using System.Collections.Specialized;

namespace CefSharp
{
    /// <summary>
    /// These enums hold only a few of the library's members, and their numeric values need not
    /// match the library's.
    /// </summary>
    public enum ResourceType { MainFrame, Image, Ping }
    public enum CefReturnValue { Cancel, Continue }
    public enum UrlRequestStatus { Unknown, Success, Failed }
    public enum CefErrorCode { None, CertAuthorityInvalid }
    public enum CefMenuCommand { Back = 100, Copy = 110, UserFirst = 1000 }
    public enum CefEventFlags { None }
    public enum CefJsDialogType { Alert, Confirm, Prompt }
    public enum KeyType { RawKeyDown, KeyDown, KeyUp, Char }
    public enum KeyEventType { RawKeyDown, KeyDown, KeyUp, Char }
    public enum WindowOpenDisposition { Unknown, NewPopup }

    public interface IRequest
    {
        string Url { get; set; }
        string Method { get; }
        ulong Identifier { get; }
        ResourceType ResourceType { get; }
        void SetHeaderByName(string name, string value, bool overwrite);
    }

    public class Request : IRequest
    {
        public string Url { get; set; }
        public string Method { get; set; } = "GET";
        public ulong Identifier { get; set; }
        public ResourceType ResourceType { get; set; }
        public NameValueCollection Headers { get; } = new NameValueCollection();

        public void SetHeaderByName(string name, string value, bool overwrite)
        {
            if (overwrite || Headers[name] == null)
                Headers[name] = value;
        }
    }

    public interface IResponse
    {
        int StatusCode { get; set; }
        string StatusText { get; set; }
        string MimeType { get; set; }
        NameValueCollection Headers { get; }
    }

    public class Response : IResponse
    {
        public int StatusCode { get; set; }
        public string StatusText { get; set; }
        public string MimeType { get; set; }
        public NameValueCollection Headers { get; } = new NameValueCollection();
    }

    public class Cookie
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Path { get; set; }
        public string Domain { get; set; }
    }

    public class DownloadItem
    {
        public string SuggestedFileName { get; set; }
        public bool IsInProgress { get; set; }
        public bool IsComplete { get; set; }
    }

    public class JavascriptResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public object Result { get; set; }
    }

    public class KeyEvent
    {
        public KeyEventType Type { get; set; }
        public int WindowsKeyCode { get; set; }
    }

    public class CefCustomScheme
    {
        public string SchemeName { get; set; }
        public ISchemeHandlerFactory SchemeHandlerFactory { get; set; }
    }

    /// <summary>
    /// Built from the frame alone here; the library's load event arguments also carry the browser,
    /// and the load-start ones also carry the transition type.
    /// </summary>
    public class FrameLoadStartEventArgs : EventArgs
    {
        public IFrame Frame { get; }
        public string Url => Frame.Url;

        public FrameLoadStartEventArgs(IFrame frame)
        {
            Frame = frame;
        }
    }

    public class FrameLoadEndEventArgs : EventArgs
    {
        public IFrame Frame { get; }
        public string Url => Frame.Url;

        public FrameLoadEndEventArgs(IFrame frame)
        {
            Frame = frame;
        }
    }

    /// <summary>
    /// Empty in this stub, while the library's version reports the frame, error code, error text
    /// and failed URL.
    /// </summary>
    public class LoadErrorEventArgs : EventArgs { }

    public class LoadingStateChangedEventArgs : EventArgs
    {
        public bool IsLoading { get; }

        public LoadingStateChangedEventArgs(bool isLoading)
        {
            IsLoading = isLoading;
        }
    }

    public class TitleChangedEventArgs : EventArgs
    {
        public string Title { get; }

        public TitleChangedEventArgs(string title)
        {
            Title = title;
        }
    }

    public class AddressChangedEventArgs : EventArgs
    {
        public string Address { get; }

        public AddressChangedEventArgs(string address)
        {
            Address = address;
        }
    }
}
