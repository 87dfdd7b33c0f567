/*
 * Bridges page script and the host browser. Script calls these methods to read or set the browser
 * size, take screenshots, log, keep the loading handler busy, make HTTP requests and run code
 * through the context's lambda evaluator. Results of the asynchronous calls return to the page by
 * running window.___global.promises.accept or reject in the calling frame. A promise registry
 * works the other way: C# creates a numbered JavaScriptPromise, script later settles it through
 * setAsyncResponse or failAsyncResponse, and WaitForAsyncResponse awaits it while polling that the
 * creating window still exists. LoadingHandler and UserAgent must be assigned before script uses
 * them, and GlobalStorage and UniqueId are static, so every instance shares them.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CefSharp;
using Utilities;
using System.Diagnostics;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Web;
using System.Text;
using CefSharp.WinForms;
using CefSharpShared;
using CefSharpShared.Net;
using HttpRequest = CefSharpShared.Net.HttpRequest;

namespace CefSharpServer
{
    // See JavaScript's window.___global.

    public class JSObject
    {
        public JSObject(IJSObjectBrowser browser)
        {
            Browser = browser;
        }

        #region Debugging
        /// <summary>
        /// Under Conditional, calls to this method and the evaluation of their arguments are
        /// removed from builds without DEBUG defined.
        /// </summary>
        [Conditional("DEBUG")]
        private void DebugLog(string msg)
        {
            Browser.InternalDebugLog(msg);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Fetched from the browser on every read; nothing is cached here.
        /// </summary>
        public string dynamicInjectUpdate { get { return Browser.GetDynamicInjectUpdateCode(); } }
        #endregion


        #region Promises

        /// <summary>
        /// Incremented only under PromiseLock, so ids are unique within this instance and the first
        /// promise gets 1.
        /// </summary>
        private int LastPromiseId = 0;
        private object PromiseLock = new object();
        /// <summary>
        /// Every live promise by id, guarded by PromiseLock. An entry leaves only when its promise
        /// is disposed, so a settled promise stays registered until then.
        /// </summary>
        private Dictionary<int, JavaScriptPromise> Promises = new Dictionary<int, JavaScriptPromise>();

        /// <summary>
        /// Handle for one awaited script answer. Disposing it unregisters the id, after which
        /// responses for that id are ignored.
        /// </summary>
        public class JavaScriptPromise : IPromise, IDisposable
        {
            private readonly JSObject Parent;
            public int Id { get; }
            /// <summary>
            /// Settled at most once: every path uses TrySet, so whichever of script answer, window
            /// check or cancellation comes first wins and the rest do nothing.
            /// </summary>
            public readonly TaskCompletionSource<IErrorMonad<string>> TaskSource = new TaskCompletionSource<IErrorMonad<string>>();

            public JavaScriptPromise(JSObject parent, int id)
            {
                Parent = parent;
                this.Id = id;
            }

            public void Dispose()
            {
                Parent.DestroyPromise(Id);
            }
        }

        /// <summary>
        /// The caller owns the returned promise and must dispose it, or its entry stays in
        /// Promises.
        /// </summary>
        internal JavaScriptPromise CreatePromise()
        {
            lock (PromiseLock)
            {
                int id = ++LastPromiseId;
                var promise = new JavaScriptPromise(this, id);
                Promises[id] = promise;

                return promise;
            }
        }

        private void DestroyPromise(int id)
        {
            lock (PromiseLock)
            {
                Promises.Remove(id);
            }
        }

        /// <summary>
        /// Returns false when the frame is missing, disposed or invalid, or when the frame now
        /// reports a different window id. Any exception, including a failed script evaluation,
        /// yields true, so a passing failure keeps the wait alive instead of failing the promise.
        /// </summary>
        private async Task<bool> IsWindowAlive(long frameId, long windowId)
        {
            try
            {
                var frame = Browser.WebBrowser.GetBrowser().GetFrame(frameId);
                if(frame == null || frame.IsDisposed || !frame.IsValid)
                    return false;

                // Reads the window id kept by the page script; a mismatch with the id captured at
                // creation means the frame no longer holds that window.
                var result = await frame.EvaluateJavaScript("window.___global.windowId");
                if(!result.Success)
                    throw new Exception(result.Message);
                else
                    return windowId == Convert.ToInt64(result.Result);
            }
            catch(Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// Waits for asynchronous response (promise) from JavaScript.
        /// </summary>
        /// <param name="asyncResponseId">Promise Id.</param>
        /// <returns>JS response (string) or Error.</returns>
        internal async Task<IErrorMonad<string>> WaitForAsyncResponse(int asyncResponseId, long frameId, long windowId, CancellationToken ct)
        {
            // Throws ArgumentException when the id was never created or its promise is already
            // disposed.
            JavaScriptPromise promise = null;
            lock (PromiseLock)
            {
                if (!Promises.TryGetValue(asyncResponseId, out promise))
                    throw new ArgumentException("This promise does not exist.");
            }

            // Watchdog that checks once a second. It leaves the loop when the task settles or the
            // window is gone, then tries to fail the promise; if the script already answered, say
            // after 2.5 s, the loop exits on the next check and that TrySetResult has no effect.
            Tasks.Forget(Task.Run(async delegate
            {
                while(!promise.TaskSource.Task.IsCompleted && await IsWindowAlive(frameId, windowId))
                    await Task.Delay(1000);

                promise.TaskSource.TrySetResult(ErrorMonad.Error<string>(new Exception("Window where promise was created is gone.")));
            }));

            // Cancelling ct cancels the task, so the await throws instead of returning; a token
            // that is already cancelled runs the callback at once. The registration is disposed
            // once the await finishes.
            using(ct.Register(() => promise.TaskSource.TrySetCanceled()))
                return await promise.TaskSource.Task;
        }
        #endregion

        #region From JavaScript
        public string screenshot()
        {
            return Browser.GetScreenshotBase64();
        }

        /// <summary>
        /// Width and height go into an object array so script receives a two-element array.
        /// </summary>
        public object[] getBrowserSize()
        {
            var size = Browser.BrowserSize;
            return new object[] { size.Width, size.Height };
        }

        /// <summary>
        /// Expects exactly two numbers. Convert.ToInt32 rounds doubles half to even, so [800.5,
        /// 600.5] becomes 800 by 600.
        /// </summary>
        public void setBrowserSize(object[] size)
        {
            if(size.Length != 2)
                throw new ArgumentException("Size must have two elements.");

            Browser.BrowserSize = new System.Drawing.Size(Convert.ToInt32(size[0]), Convert.ToInt32(size[1]));
        }

        public string testToUpperCase(string text)
        {
            return text?.ToUpperInvariant();
        }

        public void test()
        {
            Test?.Invoke();
        }

        /// <summary>
        /// Frame ids arrive as doubles because script numbers are doubles; the cast drops any
        /// fraction.
        /// </summary>
        public void pressKey(double frameId, int key)
        {
            Browser.DoPressKey((long)frameId, key);
        }

        public void focusFrame(double frameId)
        {
            Browser.DoFocusFrame((long)frameId);
        }

        /// <summary>
        /// An unknown or already disposed id is ignored, and only the first answer for a promise
        /// takes effect.
        /// </summary>
        public void setAsyncResponse(int id, string value)
        {
            JavaScriptPromise promise = null;
            lock (PromiseLock)
            {
                if(!Promises.TryGetValue(id, out promise))
                    return;
            }

            promise?.TaskSource.TrySetResult(ErrorMonad.Unit<string>(value));
        }

        /// <summary>
        /// Mirror of setAsyncResponse, except the promise is settled with an error built from the
        /// script's message.
        /// </summary>
        public void failAsyncResponse(int id, string error)
        {
            JavaScriptPromise promise = null;
            lock (PromiseLock)
            {
                if(!Promises.TryGetValue(id, out promise))
                    return;
            }

            promise?.TaskSource.TrySetResult(ErrorMonad.Error<string>(new Exception(error)));
        }

        /// <summary>
        /// Only sets the flag; nothing here clears it.
        /// </summary>
        public void needsAdvance()
        {
            WantsAdvance = true;
        }

        /// <summary>
        /// Severity is the integer value of the enum. Unknown values fall back, so 99 logs as Debug
        /// and, when global, as Message.
        /// </summary>
        public void log(string msg, int severity, bool global)
        {
            Logger.Log(Browser, Enum.IsDefined(typeof(LogType), severity) ? (LogType)severity : LogType.Debug, msg);

            if(global)
                SimpleLog.Log(msg, Enum.IsDefined(typeof(SimpleLog.Severity), severity) ? (SimpleLog.Severity)severity : SimpleLog.Severity.Message);
        }

        public void debug(string msg)
        {
        }

        /// <summary>
        /// A timeout of 0 becomes PreventIdleTimeout, 5000 ms; other values pass through unchanged.
        /// The returned id is what script later hands to allowIdle.
        /// </summary>
        public long preventIdle(int timeout, string excuse)
        {
            if(timeout == 0)
                timeout = PreventIdleTimeout;

            var preventor = LoadingHandler.PreventIdle(timeout, new RequestExcuse("JSObject: " + excuse));
            return preventor.Id;
        }

        public void allowIdle(long id)
        {
            LoadingHandler.DisposeRequest(id);
        }

        /// <summary>
        /// Only writes a local debug log entry; no state changes.
        /// </summary>
        public void poke()
        {
            log("Will load", (int)LogType.Debug, false);
        }

        /// <summary>
        /// The three strings must be JSON objects mapping names to string lists; malformed JSON
        /// throws back to the script before the event fires.
        /// </summary>
        public void notifyPreviewChanged(double frameId, int elementCount, string extractors, string filters, string transforms)
        {
            PreviewChanged?.Invoke(this, new PreviewChangedEventArgs((long)frameId, elementCount,
                JsonConvert.DeserializeObject<Dictionary<string, List<string>>> (extractors),
                JsonConvert.DeserializeObject<Dictionary<string, List<string>>>(filters),
                JsonConvert.DeserializeObject<Dictionary<string, List<string>>>(transforms)));
        }

        public void notifySelectingChanged(double frameId, bool value)
        {
            SelectingChanged?.Invoke(this, new SelectingChangedEventArgs((long)frameId, value));
        }

        public string getUserAgent()
        {
            return UserAgent;
        }

        /// <summary>
        /// Null headersJSON sends no headers and a null body sends none. A timeout of 0 or less
        /// becomes 100000 ms, and the request goes through the browser's non-browser proxy. The
        /// result is JSON text holding the response headers and the body, either as text or as
        /// base64 when returnBase64 is set.
        /// </summary>
        public string webRequest(string url, string method, string headersJSON, bool bodyIsBase64, string body, int timeout, bool returnBase64)
        {
            var headers = headersJSON != null ? JsonConvert.DeserializeObject<Dictionary<string, string>>(headersJSON) : null;
            var bodyBytes = body != null ? bodyIsBase64 ? Convert.FromBase64String(body) : Encoding.UTF8.GetBytes(body) : null;

            var response = HttpRequest.WebRequest(url, method, headers, bodyBytes, timeout > 0 ? timeout : 100000, false, Browser.GetNonBrowserProxy());
            var resultBody = returnBase64 ? Convert.ToBase64String(response.BodyBytes) : response.BodyText;
            // Both parts go through SerializeObject, so quotes in the body are escaped and the
            // text is a valid object literal that webRequestAsync can insert straight into script.
            return "{ \"headers\": " + JsonConvert.SerializeObject(response.Headers) + ", \"response\": " + JsonConvert.SerializeObject(resultBody)+ " }";
        }

        /// <summary>
        /// Returns at once. The answer reaches the page as accept with the JSON built by
        /// webRequest, or as reject with the exception message, in the given frame.
        /// </summary>
        public void webRequestAsync(double frameId, double promiseId, string url, string method, string headersJSON, bool bodyIsBase64, string body, int timeout, bool returnBase64)
        {
            Task.Run(async () =>
            {
                try
                {
                    await Task.Delay(1); // Making the call make async.

                    var response = webRequest(url, method, headersJSON, bodyIsBase64, body, timeout, returnBase64);
                    Tasks.Forget(Browser.RunScript((long)frameId, string.Format("window.___global.promises.accept({0}, {1})", (long)promiseId, response)));
                }
                catch(Exception e)
                {
                    // Passing true makes the encoder add the surrounding quotes, so the message
                    // becomes a complete script string literal.
                    var escapedError = HttpUtility.JavaScriptStringEncode(e.Message, true);
                    Tasks.Forget(Browser.RunScript((long)frameId, string.Format("window.___global.promises.reject({0}, {1})", (long)promiseId, escapedError)));
                }
            });
        }

        /// <summary>
        /// Same accept or reject flow as webRequestAsync. The evaluator's result is inserted into
        /// the script without escaping, so it must already be valid script, such as JSON.
        /// </summary>
        public void evaluate(double frameId, double promiseId, string code)
        {
            Task.Run(() =>
            {
                try
                {
                    try
                    {
                        if (Browser.BrowserContext?.LambdaEvaluator == null)
                            throw new Exception("There is no lambda evaluator");

                        var response = Browser.BrowserContext.LambdaEvaluator.Evaluate(code);
                        Tasks.Forget(Browser.RunScript((long)frameId, string.Format("window.___global.promises.accept({0}, {1})", (long)promiseId, response)));
                    }
                    catch (AggregateException ae)
                    {
                        // Flattening and rethrowing the first inner exception lets the reject
                        // message carry the real error rather than the aggregate's generic text.
                        throw ae.Flatten().InnerException;
                    }
                }
                catch(Exception e)
                {
                    var escapedError = HttpUtility.JavaScriptStringEncode(e.Message, true);
                    Tasks.Forget(Browser.RunScript((long)frameId, string.Format("window.___global.promises.reject({0}, {1})", (long)promiseId, escapedError)));
                }
            });
        }

        /// <summary>
        /// These three calls report false, or do nothing, when there is no context or no evaluator.
        /// </summary>
        public bool holdBrowsers()
        {
            return Browser.BrowserContext?.LambdaEvaluator?.HoldBrowsers() ?? false;
        }

        public void releaseBrowsers()
        {
            Browser.BrowserContext?.LambdaEvaluator?.ReleaseBrowsers();
        }

        public bool mustQuit()
        {
            return Browser.BrowserContext?.LambdaEvaluator?.MustQuit() ?? false;
        }

        /// <summary>
        /// Shared by every JSObject in the process, so one page can leave a string for another
        /// browser. Reads and writes take no lock.
        /// </summary>
        public string getGlobalStorage()
        {
            return GlobalStorage;
        }

        public void setGlobalStorage(string value)
        {
            GlobalStorage = value;
        }

        /// <summary>
        /// Interlocked on a static field keeps ids unique across all instances and threads; the
        /// first call returns 1, as a double for script.
        /// </summary>
        public double generateUniqueId()
        {
            return System.Threading.Interlocked.Increment(ref UniqueId);
        }
        #endregion

        #region Fields
        private readonly IJSObjectBrowser Browser;

        /// <summary>
        /// Must be assigned before script calls preventIdle or allowIdle, or those calls throw
        /// NullReferenceException.
        /// </summary>
        internal LoadingHandler LoadingHandler;

        internal bool WantsAdvance;

        internal string UserAgent;

        internal event EventHandler<PreviewChangedEventArgs> PreviewChanged;
        internal event EventHandler<SelectingChangedEventArgs> SelectingChanged;
        internal event Action Test;

        static private long UniqueId;

        static private string GlobalStorage;

        /// <summary>
        /// Applied when script passes a timeout of 0 to preventIdle.
        /// </summary>
        private readonly int PreventIdleTimeout = 5 * 1000; // 5 sec
        internal bool Freeze = true;
        #endregion
    }

    /// <summary>
    /// A frame and the new selecting state as reported by script.
    /// </summary>
    public class SelectingChangedEventArgs : EventArgs
    {
        public readonly long FrameId;
        public readonly bool Value;

        public SelectingChangedEventArgs(long frameId, bool value)
        {
            FrameId = frameId;
            Value = value;
        }
    }

    /// <summary>
    /// Preview state from one frame. The dictionaries are exactly what Json.NET parsed and are null
    /// when the script sent JSON null.
    /// </summary>
    public class PreviewChangedEventArgs : EventArgs
    {
        public readonly long FrameId;

        public readonly int ElementCount;

        public readonly Dictionary<string, List<string>> Extractors;
        public readonly Dictionary<string, List<string>> Filters;
        public readonly Dictionary<string, List<string>> TransformSources;

        public PreviewChangedEventArgs(long frameId, int elementCount, Dictionary<string, List<string>> extractors, Dictionary<string, List<string>> filters, Dictionary<string, List<string>> transformSources)
        {
            FrameId = frameId;
            ElementCount = elementCount;
            Extractors = extractors;
            Filters = filters;
            TransformSources = transformSources;
        }
    }
}
