/*
 * Event data for one change between idle and busy, with the excuse recorded at that moment.
 * IsLoading is always the negation of IsIdle, so the two can never disagree.
 */
using System;
using Utilities;

namespace CefSharpServer
{
    public class IdleChangedEventArgs : EventArgs
    {
        public bool IsIdle { get; }
        public bool IsLoading { get { return !IsIdle; } }
        public RequestExcuse Excuse { get; }

        public IdleChangedEventArgs(bool isIdle, RequestExcuse excuse)
        {
            IsIdle = isIdle;
            Excuse = excuse;
        }
    }
}
