/*
 * Maps a browser request identifier to the page task waiting for that request. Entries are added
 * when a crawl URL is redirected and taken out when the matching request is served. Every access
 * goes through Locker.
 */
using CefSharpShared.Crawling.CommonCrawl;
using System.Collections.Generic;
using System.Threading.Tasks;
using Utilities;

namespace CefSharpServer
{
    public class CrawlUrlMap
    {
        private object Locker = new object();
        private Dictionary<ulong, Task<CommonCrawlPage>> Data = new Dictionary<ulong, Task<CommonCrawlPage>>();

        public void Add(ulong requestId, Task<CommonCrawlPage> page)
        {
            lock (Locker)
            {
                // Indexer assignment, so a repeated identifier replaces the earlier task instead
                // of throwing.
                Data[requestId] = page;
            }

            // Schedules a one-off Remove of the same identifier, which does nothing if
            // GetAndRemove has already taken it.
            OneTimeTimer.Start(10_000, t =>
            {
                Remove(requestId);
            });
        }

        public void Remove(ulong requestId)
        {
            lock (Locker)
            {
                Data.Remove(requestId);
            }
        }

        public bool GetAndRemove(ulong requestId, out Task<CommonCrawlPage> task)
        {
            lock (Locker)
            {
                // Lookup and removal share one lock, so two callers can't both receive the same
                // task.
                if (Data.TryGetValue(requestId, out task))
                {
                    Data.Remove(requestId);
                    return true;
                }
            }
            task = null;
            return false;
        }

        public bool Contains(ulong requestId)
        {
            lock (Locker)
            {
                return Data.ContainsKey(requestId);
            }
        }
    }
}
