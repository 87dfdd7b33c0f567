/*
 * Serves pages through CommonCrawlResourceHandler in place of live web loads. A crawl URL is
 * parsed, and the page task for it is stored in UrlMap under the request's identifier. The browser
 * is then redirected to the page's own address. When that http or https request arrives with the
 * same identifier, Create takes the stored task out of the map and serves it. CanHandleRequest
 * lets other http(s) loads be cancelled before they reach Create, and two fixed URL prefixes
 * bypass the map and load normally.
 */
using CefSharp;
using CefSharp.Callback;
using CefSharp.Handler;
using CefSharpShared;
using CefSharpShared.Crawling.CommonCrawl;
using System;
using System.Collections.Concurrent;
using System.Net;

namespace CefSharpServer
{
    public class CrawlSchemeHandlerFactory : ISchemeHandler, ISchemeHandlerFactory
    {
        public readonly CrawlUrlMap UrlMap = new CrawlUrlMap();

        public IResourceHandler Create(IBrowser browser, IFrame frame, string schemeName, IRequest request)
        {
            if (schemeName == "crawl")
            {
                if (CrawlUrlData.TryParse(request.Url, out var urlData))
                {
                    // Only the first page of the parsed data is requested. The entry must exist
                    // before the redirect is followed, because the http branch below looks it up
                    // by this same identifier.
                    UrlMap.Add(request.Identifier, urlData.GetPage(0));
                    return new RedirectResourceHandler(urlData.Url);
                }
                else
                {
                    return ResourceHandler.ForErrorMessage("Bad Request.", HttpStatusCode.BadRequest);
                }
            }

            if (schemeName == "http" || schemeName == "https")
            {
                // Returning null leaves the allowed prefixes to CEF's default network handling.
                if (IsAllowedRequest(request.Url))
                    return null;

                // GetAndRemove hands each stored task out once, so a repeated load under the same
                // identifier gets the 404 below.
                if (UrlMap.GetAndRemove(request.Identifier, out var task))
                {
                    return new CommonCrawlResourceHandler(task);
                }
                else
                {
                    return ResourceHandler.ForErrorMessage("Not Found.", HttpStatusCode.NotFound);
                }
            }

            // Any other scheme registered below, such as helium, gets this blank start page.
            return ResourceHandler.FromString(@"<html><head><title>Starting Page</title><script>var test = window;</script></head><body></body></html>");
        }

        public bool CanHandleRequest(IRequest request)
        {
            var uri = new Uri(request.Url);
            if (uri.Scheme == "http" || uri.Scheme == "https")
            {
                if (IsAllowedRequest(request.Url))
                    return true;

                // An http(s) request with no stored page returns false, which OnBeforeResourceLoad
                // in RequestHandler turns into a cancelled load.
                return UrlMap.Contains(request.Identifier);
            }
            return true;
        }

        private static bool IsAllowedRequest(string url)
        {
            return url.StartsWith(@"https://www.product-site.example/forum/") ||
                   url.StartsWith(@"https://cdnjs.cloudflare.com/ajax/libs/highlight.js/");
        }

        public void Register(CefSettingsBase cefSettings)
        {
            cefSettings.RegisterScheme(new CefCustomScheme { SchemeName = "helium", SchemeHandlerFactory = this });
            cefSettings.RegisterScheme(new CefCustomScheme { SchemeName = "http", SchemeHandlerFactory = this });
            cefSettings.RegisterScheme(new CefCustomScheme { SchemeName = "https", SchemeHandlerFactory = this });
            cefSettings.RegisterScheme(new CefCustomScheme { SchemeName = "crawl", SchemeHandlerFactory = this });
        }

        public void Register(RequestContext reqContext)
        {
            reqContext.RegisterSchemeHandlerFactory("helium", "", this);
            reqContext.RegisterSchemeHandlerFactory("http", "", this);
            reqContext.RegisterSchemeHandlerFactory("https", "", this);
            reqContext.RegisterSchemeHandlerFactory("crawl", "", this);
        }
    }
}
