/*
 * Carries the new loading state and a short message naming the URL that caused the change.
 */
using System;

namespace CefSharpServer
{
    public class RequestStateChangedEventArgs : EventArgs
    {
        public bool IsLoading { get; }
        public string Message { get; }

        public RequestStateChangedEventArgs(bool isLoading, string message)
        {
            IsLoading = isLoading;
            Message = message;
        }
    }
}
