using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace CefSharpShared.Crawling.CommonCrawl
{
    /// <summary>
    /// A page of a crawl, named by "crawl://&lt;crawl id&gt;/&lt;page url&gt;".
    /// </summary>
    public class CrawlUrlData
    {
        public static string IndexServerUrl = "https://index.commoncrawl.org";
        public static string DataServerUrl = "https://data.commoncrawl.org";

        private const string Prefix = "crawl://";

        public string CrawlId { get; }
        public string Url { get; }

        private CrawlUrlData(string crawlId, string url)
        {
            CrawlId = crawlId;
            Url = url;
        }

        public static bool TryParse(string crawlUrl, out CrawlUrlData data)
        {
            data = null;
            if (crawlUrl == null || !crawlUrl.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase))
                return false;

            var parts = crawlUrl.Substring(Prefix.Length).Split(new[] { '/' }, 2);
            if (parts.Length < 2 || parts[0] == "" || !Uri.TryCreate(parts[1], UriKind.Absolute, out var uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
                return false;

            data = new CrawlUrlData(parts[0], parts[1]);
            return true;
        }

        /// <summary>
        /// Finds the page's captures in the crawl's index and reads the n-th from the archive.
        /// </summary>
        public async Task<CommonCrawlPage> GetPage(int n)
        {
            using (var client = new HttpClient())
            {
                var index = await client.GetStringAsync($"{IndexServerUrl}/{CrawlId}-index?url={Uri.EscapeDataString(Url)}&output=json");
                var capture = JsonConvert.DeserializeObject<IndexEntry>(index.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)[n]);

                var request = new HttpRequestMessage(HttpMethod.Get, $"{DataServerUrl}/{capture.FileName}");
                request.Headers.Range = new RangeHeaderValue(capture.Offset, capture.Offset + capture.Length - 1);
                using (var response = await client.SendAsync(request))
                {
                    response.EnsureSuccessStatusCode();
                    using (var gzip = new GZipStream(await response.Content.ReadAsStreamAsync(), CompressionMode.Decompress))
                    using (var record = new MemoryStream())
                    {
                        await gzip.CopyToAsync(record);
                        return new CommonCrawlPage(WarcRecord.Parse(record.ToArray()));
                    }
                }
            }
        }

        private class IndexEntry
        {
            [JsonProperty("filename")]
            public string FileName { get; set; }

            [JsonProperty("offset")]
            public long Offset { get; set; }

            [JsonProperty("length")]
            public long Length { get; set; }
        }
    }

    public class CommonCrawlPage
    {
        public WarcRecord Warc { get; }

        public CommonCrawlPage(WarcRecord warc)
        {
            Warc = warc;
        }
    }

    public class HttpStatus
    {
        public int StatusCode { get; }
        public string StatusText { get; }

        public HttpStatus(int statusCode, string statusText)
        {
            StatusCode = statusCode;
            StatusText = statusText;
        }
    }
}
