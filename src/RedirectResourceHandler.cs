/*
 * Answers a request with a redirect, or with a 404 page when the target URL is null. One
 * constructor takes a fixed URL and the other awaits a task for it. For the task form, GetStream
 * must run before GetResponseHeaders, since awaiting the task is what sets RedirectUrl.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using CefSharp;

namespace CefSharpServer
{
    public class RedirectResourceHandler : StreamResourceHandler
    {
        private readonly Func<Task<Stream>> DoGetStream;
        private string RedirectUrl;

        protected override Task<Stream> GetStream()
        {
            return DoGetStream();
        }

        public RedirectResourceHandler(Task<string> redirectUrlTask)
        {
            DoGetStream = async () =>
            {
                RedirectUrl = await redirectUrlTask;

                // A null target yields the "Page not found." body; a redirect returns no stream
                // because it carries no body.
                return RedirectUrl == null ? new MemoryStream(Encoding.UTF8.GetBytes("Page not found.")) : null;
            };
        }

        public RedirectResourceHandler(string redirectUrl)
        {
            // Rejects null, so this form always redirects.
            RedirectUrl = redirectUrl ?? throw new ArgumentNullException(nameof(redirectUrl));
            DoGetStream = () => Task.FromResult<Stream>(null);
        }

        public override void GetResponseHeaders(IResponse response, out long responseLength, out string redirectUrl)
        {
            if (RedirectUrl != null)
            {
                redirectUrl = RedirectUrl;
                // -1 leaves the response length unknown.
                responseLength = -1;
            }
            else
            {
                redirectUrl = null;
                responseLength = -1;
                // Reached only through the task constructor when the task produced null.
                response.StatusCode = 404;
                response.StatusText = "Not Found";
            }
        }
    }
}
