using System;
using System.Collections.Generic;
using System.Linq;

namespace Utilities
{
    /// <summary>
    /// Why a request was made.
    /// </summary>
    public class RequestExcuse
    {
        public string Text { get; }

        public RequestExcuse(string text)
        {
            Text = text;
        }

        public override string ToString()
        {
            return Text;
        }
    }

    public interface IDisposableRequest : IDisposable
    {
        long Id { get; }
    }

    /// <summary>
    /// Live requests, each ended by disposing it, by its id or by its timeout. Any is raised when
    /// the pile stops being empty, Empty when it becomes empty.
    /// </summary>
    public class ConcurrentRequestPile
    {
        private readonly object Locker = new object();
        private readonly Dictionary<long, RequestExcuse> Requests = new Dictionary<long, RequestExcuse>();
        private long LastId;

        public Action<string> InternalDebugLog { get; set; }

        public event EventHandler<RequestExcuse> Any;
        public event EventHandler Empty;
        public event EventHandler<string> RequestTimeout;

        public ICountable<string> RequestsInfo
        {
            get
            {
                lock (Locker)
                    return Requests.Select(kvp => $"Request {kvp.Key}: {kvp.Value}").ToCountable();
            }
        }

        public IDisposableRequest CreateRequest(RequestExcuse excuse, int timeout)
        {
            long id;
            lock (Locker)
            {
                id = ++LastId;
                Requests[id] = excuse;
                InternalDebugLog?.Invoke($"Request {id} created: {excuse}");
                if (Requests.Count == 1)
                    Any?.Invoke(this, excuse);
            }

            if (timeout > 0)
            {
                OneTimeTimer.Start(timeout, _ =>
                {
                    if (Remove(id))
                        RequestTimeout?.Invoke(this, excuse.Text);
                });
            }

            return new Request(this, id);
        }

        public void DisposeRequest(long id)
        {
            Remove(id);
        }

        public void Clear()
        {
            lock (Locker)
            {
                foreach (var id in Requests.Keys.ToList())
                    Remove(id);
            }
        }

        private bool Remove(long id)
        {
            lock (Locker)
            {
                if (!Requests.Remove(id))
                    return false;

                InternalDebugLog?.Invoke($"Request {id} ended");
                if (Requests.Count == 0)
                    Empty?.Invoke(this, EventArgs.Empty);
                return true;
            }
        }

        private class Request : IDisposableRequest
        {
            private readonly ConcurrentRequestPile Parent;
            public long Id { get; }

            public Request(ConcurrentRequestPile parent, long id)
            {
                Parent = parent;
                Id = id;
            }

            public void Dispose()
            {
                Parent.DisposeRequest(Id);
            }
        }
    }
}
