/*
 * Tracks every outstanding resource load of a browser and filters loads before they start. The
 * single nested ResourceRequestHandler serves every request. Its OnBeforeResourceLoad asks
 * SchemeHandler, the image setting and BlockList whether to cancel, then records the request in
 * PendingRequests. OnResourceLoadComplete removes the request, logs its timing and raises the
 * events. LoadingStateChanged fires when the pending count goes from zero to one and back to zero,
 * and a timer drops entries older than an emergency timeout so a load that never completes still
 * ends the loading state.
 */
using CefSharp;
using CefSharp.Handler;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using CefSharpShared;
using CefSharpShared.Utils;
using Utilities;
using System.Threading;

namespace CefSharpServer
{
    public class RequestHandler : CefSharp.Handler.RequestHandler
    {
        /// <summary>
        /// Loads on these schemes, compared case-insensitively, are never tracked as pending and
        /// never have their images suppressed.
        /// </summary>
        private static readonly ImmutableHashSet<string> InternalSchemeNames = ImmutableHashSet.Create(StringComparer.OrdinalIgnoreCase, new[]
        {
            "chrome-devtools",
            "devtools",
            "helium",
        });
        
        private readonly object ResourceLoadLock = new object();

        public IThreadLogger Logger { get; set; }
        public bool LogRequests { get; set; }
        public int LongRequestTime { get; set; }

        public ISchemeHandler SchemeHandler { get; set; }

        public ProxyInfo ProxyInfo { get; set; }

        public int GlobalTimeout { get; set; }
        public bool IgnoreCertificateErrors { get; set; }

        public string UserAgent { get; set; }

        /// <summary>
        /// Keyed by CEF request identifier. The value keeps the request, its URL when first seen
        /// and its start time in DateTime ticks. The nested handler and the timer touch it only
        /// under ResourceLoadLock.
        /// </summary>
        private Dictionary<ulong, (IRequest request, string url, long time)> PendingRequests = new Dictionary<ulong, (IRequest request, string url, long time)>();

        public bool IsLoading => PendingRequests.Count > 0;
        public event EventHandler<RequestStateChangedEventArgs> LoadingStateChanged;

        public event EventHandler<RequestEventArgs> BeforeResourceLoad;
        public event EventHandler<RequestEventArgs> ResourceLoadComplete;

        public event EventHandler RequestsChanged;

        public IImmutableList<string> GetRequestHandlers()
        {
            lock (ResourceLoadLock)
                return PendingRequests.Select(kvp => $"Request {kvp.Key}: {kvp.Value.url}").ToImmutableList();
        }

        private ICountable<UrlPattern> _BlockList = Countable.Empty<UrlPattern>();
        public ICountable<UrlPattern> BlockList
        {
            get => _BlockList;
            // A null assignment becomes an empty list, so OnBeforeResourceLoad can enumerate it
            // without a null check.
            set => _BlockList = value ?? Countable.Empty<UrlPattern>();
        }
        public ImageHandling ImageHandling { get; set; }

        private readonly Timer CleanupTimer;

        public RequestHandler()
        {
            ResourceHandler = new ResourceRequestHandler(this);
            // First runs after 30 seconds and then every 30 seconds.
            CleanupTimer = new Timer(_ =>
            {
                lock (ResourceLoadLock)
                {
                    var emergencyTimeout = LoadingHandler.GetEmergencyTimeout(GlobalTimeout);
                    // Walks a ToList copy because entries are removed inside the loop. Elapsed
                    // ticks divided by TicksPerMillisecond give milliseconds: for example,
                    // 450,000,000 ticks is 45,000 ms, and entries over the emergency timeout are
                    // dropped.
                    foreach (var kvp in PendingRequests.ToList())
                        if ((DateTime.Now.Ticks - kvp.Value.time) / TimeSpan.TicksPerMillisecond > emergencyTimeout)
                        {
                            PendingRequests.Remove(kvp.Key);
                            RequestsChanged?.Invoke(this, EventArgs.Empty);
                            // Only the removal that empties the map reports the stop, carrying the
                            // URL of that last timed-out entry.
                            if (PendingRequests.Count == 0)
                                LoadingStateChanged?.Invoke(this, new RequestStateChangedEventArgs(false, "Timed out " + kvp.Value.url));
                        }
                }
            }, null, 30_000, 30_000);
        }

        ~RequestHandler()
        {
            CleanupTimer.Dispose();
        }

        private readonly ResourceRequestHandler ResourceHandler;
        /// <summary>
        /// Every request, navigation or not, shares the one ResourceRequestHandler built in the
        /// constructor.
        /// </summary>
        protected override IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool isNavigation, bool isDownload,
            string requestInitiator, ref bool disableDefaultHandling)
        {
            return ResourceHandler;
        }

        protected override bool OnCertificateError(IWebBrowser chromiumWebBrowser, IBrowser browser, CefErrorCode errorCode, string requestUrl, ISslInfo sslInfo, IRequestCallback callback)
        {
            if (IgnoreCertificateErrors)
            {
                // Continue(true) accepts the certificate so the load proceeds. Otherwise the base
                // decision applies.
                callback.Continue(true);
                return true;
            }

            return base.OnCertificateError(chromiumWebBrowser, browser, errorCode, requestUrl, sslInfo, callback);
        }

        protected override bool GetAuthCredentials(IWebBrowser browserControl, IBrowser browser, string originUrl, bool isProxy, string host, int port, string realm, string scheme, IAuthCallback callback)
        {
            // Only proxy challenges are answered, with the stored user name and decrypted
            // password. Server challenges go to the base handler.
            if (isProxy && ProxyInfo != null)
            {
                callback.Continue(ProxyInfo.UserName, ProxyInfo.DecryptPassword());
                return true;
            }

            return base.GetAuthCredentials(browserControl, browser, originUrl, isProxy, host, port, realm, scheme, callback);
        }
        
        public class ResourceRequestHandler : CefSharp.Handler.ResourceRequestHandler
        {
            private readonly RequestHandler Parent;

            public ResourceRequestHandler(RequestHandler parent)
            {
                Parent = parent;
            }

            /// <summary>
            /// Checks run in order and the first rejection wins: scheme handler veto, image
            /// handling, block list, then tracking. Any exception inside the try is swallowed, and
            /// the result then comes from the base call at the end.
            /// </summary>
            protected override CefReturnValue OnBeforeResourceLoad(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback)
            {
                try
                {
                    // Skipped when no SchemeHandler is set. With the crawl factory, this cancels
                    // http(s) loads that have no stored page.
                    if (Parent.SchemeHandler != null)
                        if (!Parent.SchemeHandler.CanHandleRequest(request))
                            return CefReturnValue.Cancel;

                    var uri = new Uri(request.Url);
                    if (Parent.ImageHandling != ImageHandling.Allow && request.ResourceType == ResourceType.Image && !InternalSchemeNames.Contains(uri.Scheme))
                    {
                        if (Parent.ImageHandling == ImageHandling.ReplaceWithPixel)
                        {
                            request.Url = "helium://pixel";
                            return CefReturnValue.Continue;
                        }
                        else
                            return CefReturnValue.Cancel;
                    }

                    foreach (var pattern in Parent.BlockList)
                        if (pattern.IsMatch(uri))
                            return CefReturnValue.Cancel;

                    lock (Parent.ResourceLoadLock)
                    {
                        // Pings, internal schemes and identifiers already pending are skipped, so
                        // a repeated call for the same id keeps its first timestamp and raises no
                        // events again.
                        if (uri != null && !InternalSchemeNames.Contains(uri.Scheme) && request.ResourceType != ResourceType.Ping && !Parent.PendingRequests.ContainsKey(request.Identifier))
                        {
                            Parent.PendingRequests[request.Identifier] = (request, request.Url, DateTime.Now.Ticks);
                            Parent.RequestsChanged?.Invoke(this, EventArgs.Empty);

                            // The User-Agent override is applied only to loads that are newly
                            // tracked here.
                            if (!string.IsNullOrEmpty(Parent.UserAgent))
                                request.SetHeaderByName("User-Agent", Parent.UserAgent, true);

                            if (Parent.PendingRequests.Count == 1)
                                Parent.LoadingStateChanged?.Invoke(this, new RequestStateChangedEventArgs(true, "Loading " + request?.Url));
                        }
                    }
                    // Raised outside the lock for every load that gets this far, tracked or not.
                    Parent.BeforeResourceLoad?.Invoke(this, new RequestEventArgs(browserControl, browser, frame, request, null, UrlRequestStatus.Unknown, -1));
                }
                catch { }

                return base.OnBeforeResourceLoad(browserControl, browser, frame, request, callback);
            }

            protected override void OnResourceLoadComplete(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, IResponse response, UrlRequestStatus status, long receivedContentLength)
            {
                base.OnResourceLoadComplete(browserControl, browser, frame, request, response, status, receivedContentLength);

                lock (Parent.ResourceLoadLock)
                {
                    // Only tracked loads are timed and logged. Untracked ones go straight to the
                    // ResourceLoadComplete event below.
                    if (Parent.PendingRequests.TryGetValue(request.Identifier, out var tuple))
                    {
                        var requestTime = (DateTime.Now.Ticks - tuple.time) / TimeSpan.TicksPerMillisecond;

                        if (Parent.LogRequests)
                            Parent.Logger?.Log(LogType.Information, RequestToString(request, response, requestTime));

                        // A LongRequestTime of zero or less disables the warning. For example,
                        // with 5000, a 6200 ms load is logged as long.
                        if (Parent.LongRequestTime > 0 && requestTime > Parent.LongRequestTime)
                            Parent.Logger?.Log(LogType.Warning, $"Long request ({requestTime}ms): {tuple.url}");

                        if (Parent.PendingRequests.Remove(request.Identifier))
                        {
                            Parent.RequestsChanged?.Invoke(this, EventArgs.Empty);

                            // The last pending load finishing ends the loading state.
                            if (Parent.PendingRequests.Count == 0)
                                Parent.LoadingStateChanged?.Invoke(this, new RequestStateChangedEventArgs(false, "Loaded " + request?.Url));
                        }
                    }
                }

                Parent.ResourceLoadComplete?.Invoke(this, new RequestEventArgs(browserControl, browser, frame, request, response, status, receivedContentLength));
            }
            
            private string RequestToString(IRequest request, IResponse response, long requestTime)
            {
                return $"{request.Method} | {requestTime}ms | {response.StatusCode} | {response.MimeType} | {request.Url}";
            }
        }
    }
}
