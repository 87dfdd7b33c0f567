/*
 * Serves a page read from a Common Crawl archive record to the browser as if it had come over the
 * network. GetStream awaits the page task, stores the page and returns its content as UTF-8 bytes.
 * GetResponseHeaders then copies the recorded HTTP status and media type from that stored page, so
 * it needs GetStream to have run first.
 */
using System;
using System.IO;
using System.Net.Mime;
using CefSharpShared.Crawling.CommonCrawl;
using System.Text;
using System.Threading.Tasks;
using CefSharp;

namespace CefSharpServer
{
    public class CommonCrawlResourceHandler : StreamResourceHandler
    {
        /// <summary>
        /// Built in the constructor, so the page task is only awaited when the body is requested.
        /// </summary>
        private readonly Func<Task<Stream>> DoGetStream;
        CommonCrawlPage Page;

        public CommonCrawlResourceHandler(Task<CommonCrawlPage> pageTask)
        {
            DoGetStream = async () =>{
                Page = await pageTask;
                return new MemoryStream(UTF8Encoding.UTF8.GetBytes(Page.Warc.Content));
            };
        }

        protected override Task<Stream> GetStream()
        {
            return DoGetStream();
        }

        public override void GetResponseHeaders(IResponse response, out long responseLength, out string redirectUrl)
        {
            // -1 reports the body length as unknown.
            responseLength = -1;
            redirectUrl = null;

            response.StatusCode = Page.Warc.HttpStatus.StatusCode;
            response.StatusText = Page.Warc.HttpStatus.StatusText;

            if (Page.Warc.HttpHeaders.TryGetValue("Content-Type", out var contentType))
            {
                // ContentType parsing drops parameters, so "text/html; charset=utf-8" gives
                // "text/html".
                response.MimeType = new ContentType(contentType).MediaType;
            }
        }
    }
}
