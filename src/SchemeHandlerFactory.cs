using System;
using CefSharp;
using System.Net.Http;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace CefSharpServer
{
    public class SchemeHandlerFactory : ISchemeHandler, ISchemeHandlerFactory
    {
        /// <summary>
        /// Static, so all factory instances share one name-to-folder map. Add throws on a name that
        /// is already registered.
        /// </summary>
        private static Dictionary<string, string> CustomPaths = new Dictionary<string, string>();
        public static void RegisterCustomPath(string name, string path)
        {
            CustomPaths.Add(name, path);
        }

        public IResourceHandler Create(IBrowser browser, IFrame frame, string schemeName, IRequest request)
        {
            if (request.Url != null && !request.Url.StartsWith(@"helium://start"))
            {
                try
                {
                    var uri = new Uri(request.Url);
                    switch (uri.Host)
                    {
                        case "pixel":
                            return new FakeImageResourceHandler();
                        case "error":
                            {
                                var query = HttpUtility.ParseQueryString(uri.Query);
                                // Each parameter is HTML-encoded before it is pasted into the
                                // markup, so query text shows as text. A missing parameter yields
                                // null, which concatenates as empty.
                                var url = HttpUtility.HtmlEncode(query.Get("url"));
                                var code = HttpUtility.HtmlEncode(query.Get("code"));
                                var msg = HttpUtility.HtmlEncode(query.Get("msg"));
                                return ResourceHandler.FromString(
                                    @"<!DOCTYPE html><html><head><title>Load Error</title><script>var test = window;</script><style type=""text/css""> body { font-family: Helvetica; color: #222; padding-top: 100px; padding-left: 120px; } h1 { font-size: 40px; } h2 { font-size: 28px; } .link { color: #33a; }</style></head><body><div><h1>Error</h1><h2>Could not load <span class=""link"">" + url + "</span></h2><h2>"+ msg + " (" + code + ")</h2></div></body></html>", null, true);
                            }
                        case "custom":
                            if (uri.Segments.Length > 1)
                            {
                                if (CustomPaths.TryGetValue(uri.Segments[1].Replace("/", ""), out var basePath))
                                {
                                    var fileName = Uri.UnescapeDataString(string.Join("", uri.Segments.Skip(2)));
                                    var filePath = Path.Combine(basePath, fileName);
                                    // A path that resolves outside the registered folder, for
                                    // example through "..", breaks out to the start page.
                                    if (!IsInsideFolder(basePath, filePath))
                                        break;
                                    var mimeType = Cef.GetMimeType(Path.GetExtension(fileName));
                                    var handler = (ResourceHandler)ResourceHandler.FromFilePath(filePath, mimeType, true);
                                    // no-cache makes the browser revalidate instead of reusing a
                                    // stale copy after the file changes on disk.
                                    handler.Headers["Cache-Control"] = "no-cache";
                                    return handler;
                                }
                            }
                            break;
                    }
                }
                catch { }
            }
            return ResourceHandler.FromString(@"<html><head><title>Starting Page</title><script>var test = window;</script></head><body></body></html>");
        }

        private static bool IsInsideFolder(string basePath, string filePath)
        {
            // An empty base path means the current directory. The trailing separator keeps a
            // sibling such as C:\data2\x from passing as inside C:\data, and the comparison
            // ignores case.
            var baseFull = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseFull += Path.DirectorySeparatorChar;
            return Path.GetFullPath(filePath).StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        public void Register(CefSettingsBase cefSettings)
        {
            cefSettings.RegisterScheme(new CefCustomScheme {
                SchemeName = "helium",
                SchemeHandlerFactory = this
            });
        }

        public void Register(RequestContext reqContext)
        {
            reqContext.RegisterSchemeHandlerFactory("helium", "", this);
        }

        public bool CanHandleRequest(IRequest request)
        {
            return true;
        }
    }
}
