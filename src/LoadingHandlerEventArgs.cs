/*
 * Event data holding only whether loading is under way, fixed at construction.
 */
using System;

namespace CefSharpServer
{
    public class LoadingHandlerEventArgs : EventArgs
    {
        public bool IsLoading { get; }

        public LoadingHandlerEventArgs(bool isLoading)
        {
            IsLoading = isLoading;
        }
    }
}
