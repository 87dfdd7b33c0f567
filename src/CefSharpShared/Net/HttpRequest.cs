using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace CefSharpShared.Net
{
    public static class HttpRequest
    {
        public class Response
        {
            public Dictionary<string, string> Headers { get; }
            public byte[] BodyBytes { get; }
            public string BodyText => Encoding.UTF8.GetString(BodyBytes);

            public Response(Dictionary<string, string> headers, byte[] bodyBytes)
            {
                Headers = headers;
                BodyBytes = bodyBytes;
            }
        }

        /// <summary>
        /// The body, when given, is written at once, so the request can only be sent afterwards.
        /// </summary>
        public static HttpWebRequest CreateWebRequest(string url, string method, IDictionary<string, string> headers, byte[] body, int timeout, bool keepAlive, ProxyInfo proxy)
        {
            var request = (HttpWebRequest)System.Net.WebRequest.Create(url);
            request.Method = method ?? "GET";
            request.Timeout = timeout;
            request.KeepAlive = keepAlive;
            if (proxy != null)
                request.Proxy = new WebProxy(proxy.Address) { Credentials = new NetworkCredential(proxy.UserName, proxy.DecryptPassword()) };

            foreach (var header in headers ?? new Dictionary<string, string>())
            {
                // Headers that the request keeps as properties can't be set in its collection.
                switch (header.Key.ToLowerInvariant())
                {
                    case "content-type": request.ContentType = header.Value; break;
                    case "user-agent": request.UserAgent = header.Value; break;
                    case "accept": request.Accept = header.Value; break;
                    case "referer": request.Referer = header.Value; break;
                    default: request.Headers[header.Key] = header.Value; break;
                }
            }

            if (body != null)
            {
                using (var stream = request.GetRequestStream())
                    stream.Write(body, 0, body.Length);
            }

            return request;
        }

        /// <summary>
        /// Sends the request and answers the response, also for an HTTP error status.
        /// </summary>
        public static Response WebRequest(string url, string method, IDictionary<string, string> headers, byte[] body, int timeout, bool keepAlive, ProxyInfo proxy)
        {
            var request = CreateWebRequest(url, method, headers, body, timeout, keepAlive, proxy);
            WebResponse response;
            try
            {
                response = request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                response = e.Response;
            }

            using (response)
            using (var stream = response.GetResponseStream())
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return new Response(response.Headers.AllKeys.ToDictionary(key => key, key => response.Headers[key]), memory.ToArray());
            }
        }
    }
}
