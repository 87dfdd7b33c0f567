using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CefSharpShared.Crawling.CommonCrawl
{
    /// <summary>
    /// A WARC response record: its HTTP status, headers and body.
    /// </summary>
    public class WarcRecord
    {
        public HttpStatus HttpStatus { get; }
        public Dictionary<string, string> HttpHeaders { get; }
        public string Content { get; }

        private WarcRecord(HttpStatus httpStatus, Dictionary<string, string> httpHeaders, string content)
        {
            HttpStatus = httpStatus;
            HttpHeaders = httpHeaders;
            Content = content;
        }

        /// <summary>
        /// The WARC headers, then a block of Content-Length bytes: the HTTP status line and
        /// headers, then the body.
        /// </summary>
        public static WarcRecord Parse(byte[] record)
        {
            var warcEnd = HeaderEnd(record, 0);
            var warcHeaders = ParseHeaders(record, 0, warcEnd);
            var blockStart = warcEnd + 4;
            var blockEnd = warcHeaders.TryGetValue("Content-Length", out var length) ? blockStart + int.Parse(length) : record.Length;

            var httpEnd = HeaderEnd(record, blockStart);
            var statusLine = Encoding.UTF8.GetString(record, blockStart, httpEnd - blockStart).Split(new[] { "\r\n" }, 2, StringSplitOptions.None)[0];
            var status = statusLine.Split(new[] { ' ' }, 3);
            var content = Encoding.UTF8.GetString(record, httpEnd + 4, blockEnd - httpEnd - 4);
            return new WarcRecord(new HttpStatus(int.Parse(status[1]), status.Length > 2 ? status[2] : ""), ParseHeaders(record, blockStart, httpEnd), content);
        }

        private static int HeaderEnd(byte[] bytes, int start)
        {
            for (int i = start; i + 3 < bytes.Length; i++)
                if (bytes[i] == '\r' && bytes[i + 1] == '\n' && bytes[i + 2] == '\r' && bytes[i + 3] == '\n')
                    return i;
            throw new FormatException("A WARC record's headers have no end.");
        }

        /// <summary>
        /// Skips the first line, a version or status line.
        /// </summary>
        private static Dictionary<string, string> ParseHeaders(byte[] bytes, int start, int end)
        {
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var line in Encoding.UTF8.GetString(bytes, start, end - start).Split(new[] { "\r\n" }, StringSplitOptions.None).Skip(1))
            {
                var colon = line.IndexOf(':');
                if (colon > 0)
                    headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            return headers;
        }
    }
}
