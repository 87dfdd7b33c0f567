using System.IO;
using CefSharp;
using CefSharpShared.Crawling.CommonCrawl;
using Stubs;
using Xunit;

namespace CefSharpServer.Tests
{
    public class CrawlSchemeHandlerFactoryTests
    {
        /// <summary>
        /// One instance serves both the crawl request and the later https request with the same
        /// identifier, and the tests rely on that.
        /// </summary>
        private readonly CrawlSchemeHandlerFactory Factory = new CrawlSchemeHandlerFactory();

        /// <summary>
        /// Browser and frame are passed as null, so the factory must build its handler from the
        /// scheme and request alone.
        /// </summary>
        private IResourceHandler Create(string scheme, ulong identifier, string url)
        {
            return Factory.Create(null, null, scheme, new Request { Url = url, Identifier = identifier });
        }

        [Fact]
        public void CrawlPageIsServedFromTheArchive()
        {
            var folder = TestHost.NewFolder();
            // Writes two records into one archive file under a collection folder. The second
            // record has status 410 and a charset in its content type, and the assertion below
            // shows the charset is dropped from the MIME type.
            CommonCrawlServer.WriteWarc(Path.Combine(folder, "CC-MAIN-2024-10", "segment.warc.gz"),
                ("https://example.com/other", 200, "OK", "text/html", "<p>other</p>"),
                ("https://example.com/page", 410, "Gone", "text/plain; charset=utf-8", "archived body"));
            using (var server = new CommonCrawlServer(folder))
            {
                // Points both the index and the data lookups at the local server; these static
                // properties stay set after the test.
                CrawlUrlData.IndexServerUrl = server.Url;
                CrawlUrlData.DataServerUrl = server.Url;

                var redirect = TestHost.Read(Create("crawl", 7, "crawl://CC-MAIN-2024-10/https://example.com/page"), null);
                Assert.Equal("https://example.com/page", redirect.RedirectUrl);

                var request = new Request { Url = "https://example.com/page", Identifier = 7 };
                Assert.True(Factory.CanHandleRequest(request));
                var page = TestHost.Read(Factory.Create(null, null, "https", request), request);
                Assert.Equal((410, "Gone", "text/plain"), (page.Response.StatusCode, page.Response.StatusText, page.Response.MimeType));
                Assert.Equal("archived body", page.Body);

                // Registers identifier 11 for a URL the archive lacks; opening the matching https
                // request then cancels the callback rather than continuing it.
                Create("crawl", 11, "crawl://CC-MAIN-2024-10/https://example.com/missing");
                var missing = new Callback();
                Create("https", 11, "https://example.com/missing").Open(null, out _, missing);
                TestHost.Pump(() => missing.Cancelled);
                Assert.False(missing.Continued);
            }
        }

        [Fact]
        public void UnmappedRequestsAreRefusedUnlessAllowed()
        {
            Assert.False(Factory.CanHandleRequest(new Request { Url = "https://example.com/page", Identifier = 8 }));
            // Without an earlier crawl request for identifier 8, the factory answers this request
            // with 404.
            Assert.Equal(404, TestHost.Read(Create("https", 8, "https://example.com/page"), null).Response.StatusCode);

            const string allowed = "https://cdnjs.cloudflare.com/ajax/libs/highlight.js/highlight.min.js";
            Assert.True(Factory.CanHandleRequest(new Request { Url = allowed, Identifier = 9 }));
            // Create returns null for the allowed URL, so the factory leaves that request to
            // default handling.
            Assert.Null(Create("https", 9, allowed));

            Assert.Equal(400, TestHost.Read(Create("crawl", 10, "crawl://CC-MAIN-2024-10/not-a-url"), null).Response.StatusCode);
        }
    }
}
