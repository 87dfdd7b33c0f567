// Stand-in for the Chromium browser engine wrapper: settings, request contexts and the stream
// resource handler; what is registered is kept, and nothing is served over a network.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using CefSharp.Callback;

namespace CefSharp
{
    public static class Cef
    {
        /// <summary>
        /// Looks the type up in System.Web's MimeMapping table rather than in Chromium's own list,
        /// and accepts the extension with or without its leading dot.
        /// </summary>
        public static string GetMimeType(string extension)
        {
            return MimeMapping.GetMimeMapping("." + extension.TrimStart('.'));
        }
    }

    public class CefSettingsBase
    {
        public List<CefCustomScheme> CefCustomSchemes { get; } = new List<CefCustomScheme>();

        public void RegisterScheme(CefCustomScheme scheme)
        {
            CefCustomSchemes.Add(scheme);
        }
    }

    public class RequestContext
    {
        public Dictionary<string, ISchemeHandlerFactory> SchemeHandlerFactories { get; } = new Dictionary<string, ISchemeHandlerFactory>();

        /// <summary>
        /// The library registers a factory per scheme and domain pair; this stub ignores
        /// domainName, keeps one factory per scheme name so a later call replaces an earlier one,
        /// and always returns true.
        /// </summary>
        public bool RegisterSchemeHandlerFactory(string schemeName, string domainName, ISchemeHandlerFactory factory)
        {
            SchemeHandlerFactories[schemeName] = factory;
            return true;
        }
    }

    public class ResourceHandler : IResourceHandler
    {
        public Stream Stream { get; set; }
        public string MimeType { get; set; }
        public int StatusCode { get; set; } = 200;
        public string StatusText { get; set; } = "OK";
        public NameValueCollection Headers { get; } = new NameValueCollection();
        public bool AutoDisposeStream { get; set; }

        public static IResourceHandler FromString(string text, string mimeType = null, bool autoDisposeStream = false)
        {
            return FromStream(new MemoryStream(Encoding.UTF8.GetBytes(text)), mimeType ?? "text/html", autoDisposeStream);
        }

        public static IResourceHandler FromFilePath(string fileName, string mimeType = null, bool autoDisposeStream = false)
        {
            return FromStream(File.OpenRead(fileName), mimeType ?? Cef.GetMimeType(Path.GetExtension(fileName)), autoDisposeStream);
        }

        public static IResourceHandler ForErrorMessage(string error, HttpStatusCode statusCode)
        {
            var handler = FromStream(new MemoryStream(Encoding.UTF8.GetBytes(error)), "text/html", true);
            handler.StatusCode = (int)statusCode;
            handler.StatusText = statusCode.ToString();
            return handler;
        }

        private static ResourceHandler FromStream(Stream stream, string mimeType, bool autoDisposeStream)
        {
            return new ResourceHandler { Stream = stream, MimeType = mimeType, AutoDisposeStream = autoDisposeStream };
        }

        public bool Open(IRequest request, out bool handleRequest, ICallback callback)
        {
            handleRequest = true;
            return true;
        }

        public void GetResponseHeaders(IResponse response, out long responseLength, out string redirectUrl)
        {
            redirectUrl = null;
            responseLength = Stream.Length;
            response.StatusCode = StatusCode;
            response.StatusText = StatusText;
            response.MimeType = MimeType;
            response.Headers.Add(Headers);
        }

        public bool Read(Stream dataOut, out int bytesRead, IResourceReadCallback callback)
        {
            var buffer = new byte[dataOut.Length];
            bytesRead = Stream.Read(buffer, 0, buffer.Length);
            dataOut.Write(buffer, 0, bytesRead);
            return bytesRead > 0;
        }

        public bool Skip(long bytesToSkip, out long bytesSkipped, IResourceSkipCallback callback)
        {
            bytesSkipped = Stream.Seek(bytesToSkip, SeekOrigin.Current);
            return true;
        }

        public bool ProcessRequest(IRequest request, ICallback callback)
        {
            return Open(request, out _, callback);
        }

        public bool ReadResponse(Stream dataOut, out int bytesRead, ICallback callback)
        {
            return Read(dataOut, out bytesRead, null);
        }

        public void Cancel()
        {
        }

        public bool CanGetCookie(Cookie cookie)
        {
            return true;
        }

        public bool CanSetCookie(Cookie cookie)
        {
            return true;
        }

        public void Dispose()
        {
            if (AutoDisposeStream)
                Stream.Dispose();
        }
    }
}
