/*
 * Immutable bundle of one request's browser control, browser, frame, request, response, final
 * status and received content length, handed to event handlers.
 */
using CefSharp;
using System;

namespace CefSharpServer
{
    public class RequestEventArgs : EventArgs
    {
        public IWebBrowser BrowserControl { get; }
        public IBrowser Browser { get; }
        public IFrame Frame { get; }
        public IRequest Request { get; }
        public IResponse Response { get; }
        public UrlRequestStatus Status { get; }
        /// <summary>
        /// Holds whatever length the creator passed; this type computes nothing.
        /// </summary>
        public long ReceivedContentLength { get; }

        public RequestEventArgs(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, IResponse response, UrlRequestStatus status, long receivedContentLength)
        {
            BrowserControl = browserControl;
            Browser = browser;
            Frame = frame;
            Request = request;
            Response = response;
            Status = status;
            ReceivedContentLength = receivedContentLength;
        }
    }
}
