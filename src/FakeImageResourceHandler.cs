/*
 * Answers resource requests with the same fixed byte array and status 200 OK, instead of loading
 * the real resource.
 */
using CefSharp;
using System.IO;
using System.Threading.Tasks;

namespace CefSharpServer
{
    public class FakeImageResourceHandler : StreamResourceHandler
    {
        /// <summary>
        /// Built once and shared; each response wraps it in a new MemoryStream, so concurrent
        /// responses read from their own positions.
        /// </summary>
        private static readonly byte[] Bytes;

        static FakeImageResourceHandler()
        {
            Bytes = new byte[] { 137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82, 0, 0, 0, 1, 0, 0, 0, 1, 8, 0, 0, 0, 0, 58, 126, 155, 85, 0, 0, 0, 10, 73, 68, 65, 84, 120, 156, 99, 250, 15, 0, 1, 5, 1, 2, 207, 160, 46, 205, 0, 0, 0, 0, 73, 69, 78, 68, 174, 66, 96, 130 };
        }

        protected override Task<Stream> GetStream()
        {
            // Already completed, since nothing has to be fetched.
            return Task.FromResult<Stream>(new MemoryStream(Bytes));
        }

        public override void GetResponseHeaders(IResponse response, out long responseLength, out string redirectUrl)
        {
            // -1 reports the length as unknown, and no MIME type is set.
            responseLength = -1;
            redirectUrl = null;

            response.StatusCode = 200;
            response.StatusText = "OK";
        }
    }
}
