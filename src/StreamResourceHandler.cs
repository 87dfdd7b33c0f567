/*
 * Base for resource handlers whose body comes from a stream that GetStream produces
 * asynchronously. Open returns at once and lets DoProcessRequest await the stream, then resumes
 * CEF through the callback. Read copies the stream into CEF's buffer until it runs dry, and
 * Dispose releases it. The older ProcessRequest and ReadResponse entry points throw.
 */
using CefSharp;
using CefSharp.Callback;
using System;
using System.IO;
using System.Threading.Tasks;

namespace CefSharpServer
{
    public abstract class StreamResourceHandler : IResourceHandler
    {
        private Stream Stream;

        protected abstract Task<Stream> GetStream();

        private async void DoProcessRequest(ICallback callback)
        {
            try
            {
                Stream = await GetStream();
                // Tells CEF the handler is ready for headers and reads. Any failure in GetStream
                // cancels the request instead.
                callback.Continue();
            }
            catch
            {
                callback.Cancel();
            }
        }

        public virtual void Cancel()
        {

        }

        public virtual bool CanGetCookie(Cookie cookie)
        {
            return false;
        }

        public virtual bool CanSetCookie(Cookie cookie)
        {
            return false;
        }

        public virtual void Dispose()
        {
            Stream?.Dispose();
            Stream = null;
        }

        public virtual void GetResponseHeaders(IResponse response, out long responseLength, out string redirectUrl)
        {
            redirectUrl = null;
            // A length of -1 tells CEF the body size is unknown, so it keeps calling Read until
            // Read returns false.
            responseLength = -1;
        }

        bool IResourceHandler.ProcessRequest(IRequest request, ICallback callback)
        {
            throw new NotSupportedException();
        }

        bool IResourceHandler.ReadResponse(Stream dataOut, out int bytesRead, ICallback callback)
        {
            throw new NotSupportedException();
        }
        
        public bool Open(IRequest request, out bool handleRequest, ICallback callback)
        {
            // handleRequest false with a true return leaves the decision pending until
            // DoProcessRequest calls the callback.
            handleRequest = false;
            DoProcessRequest(callback);
            return true;
        }

        public bool Skip(long bytesToSkip, out long bytesSkipped, IResourceSkipCallback callback)
        {
            // Reports the whole requested amount as skipped and moves the stream forward from its
            // current position.
            bytesSkipped = bytesToSkip;
            Stream.Seek(bytesToSkip, SeekOrigin.Current);
            return true;
        }

        public bool Read(Stream dataOut, out int bytesRead, IResourceReadCallback callback)
        {
            bytesRead = 0;
            callback.Dispose();
            if (Stream == null)
                return false;

            // Reads at most as many bytes as the output holds. A null stream or zero bytes read
            // returns false, which ends the response.
            var buffer = new byte[dataOut.Length];
            bytesRead = Stream.Read(buffer, 0, buffer.Length);

            if (bytesRead == 0)
                return false;

            dataOut.Write(buffer, 0, bytesRead);
            return bytesRead > 0;
        }
    }
}
