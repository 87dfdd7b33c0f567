/*
 * Tracks whether a browser is busy by counting open prevent-idle requests in a
 * ConcurrentRequestPile. The pile's Any signal moves the state to busy and records the excuse, its
 * Empty signal moves it to idle, and each change raises IdleChanged and then LoadingStarted or
 * LoadingCompleted. Callers open requests with PreventIdle and close them by disposing or through
 * DisposeRequest; requests also end when their timeout passes, which raises RequestTimeout.
 * DoWhenIdle, DoWhenLoading and WaitForIdle react to the next change, and PropagateTo chains
 * handlers so a child stays busy while its parent is.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Utilities;

namespace CefSharpServer
{
    public class LoadingHandler
    {
        /// <summary>
        /// The reason at the moment the browser went busy.
        /// </summary>
        public RequestExcuse LatestExcuse { get; private set; }

        /// <summary>
        /// Log Action.
        /// </summary>
        public Action<string> InternalDebugLog
        {
            // Forwarded straight to the pile, which does the logging.
            get { return PreventIdleRequestPile.InternalDebugLog; }
            set { PreventIdleRequestPile.InternalDebugLog = value; }
        }

        /// <summary>
        /// Reasons to be busy.
        /// </summary>
        public ICountable<string> RequestsInfo { get { return PreventIdleRequestPile.RequestsInfo; } }

        /// <summary>
        /// Whether there is no active reason to be busy.
        /// </summary>
        public bool IsIdle { get { return _IsIdle; } private set { SetIsIdle(value); } }

        /// <summary>
        /// Milliseconds before a busy reason is disposed.
        /// </summary>
        public int GlobalTimeout { get; set; }

        /// <summary>
        /// Fires when browser goes idle or busy.
        /// </summary>
        public event EventHandler<IdleChangedEventArgs> IdleChanged;

        /// <summary>
        /// Fires when browser goes busy.
        /// </summary>
        public event EventHandler LoadingStarted;

        /// <summary>
        /// Fires when browser goes idle.
        /// </summary>
        public event EventHandler LoadingCompleted;

        /// <summary>
        /// Fires when some request timed out.
        /// </summary>
        public event EventHandler<string> RequestTimeout;

        /// <summary>
        /// Monitor locks are reentrant, so SetIsIdle locking again inside the pile handlers does
        /// not deadlock. Events are raised while it is held, so subscribers run under this lock.
        /// </summary>
        private readonly object StateLocker = new object();

        private readonly ConcurrentRequestPile PreventIdleRequestPile = new ConcurrentRequestPile();

        /// <summary>
        /// Starts idle with no event raised until the first request arrives.
        /// </summary>
        private bool _IsIdle = true;

        public LoadingHandler()
        {
            PreventIdleRequestPile.Any += PreventIdleRequestPile_Any;
            PreventIdleRequestPile.Empty += PreventIdleRequestPile_Empty;
            // Timeouts are raised again with this handler as the sender.
            PreventIdleRequestPile.RequestTimeout += (s, e) => RequestTimeout?.Invoke(this, e);
        }

        /// <summary>
        /// Keeps the child busy while this handler is busy.
        /// </summary>
        /// <param name="child">Child Loading Handler.</param>
        public void PropagateTo(LoadingHandler child)
        {
            // Subscribes one of the child's PreventIdleAction callbacks to this handler's
            // IdleChanged. When the parent goes busy, the child opens one request carrying the
            // parent's excuse and its own GlobalTimeout, and disposes it when the parent goes
            // idle. The subscription is never removed.
            child.LoadOnEvent<EventHandler<IdleChangedEventArgs>>(
                action => (s, e) => action.Invoke(e.IsLoading, e.Excuse),
                handler => IdleChanged += handler);
        }

        public void CancelAll()
        {
            PreventIdleRequestPile.Clear();
        }

        public void DisposeRequest(long id)
        {
            PreventIdleRequestPile.DisposeRequest(id);
        }

        public IDisposableRequest PreventIdle(int timeout, RequestExcuse excuse)
        {
            return PreventIdleRequestPile.CreateRequest(excuse, timeout);
        }

        /// <summary>
        /// Uses GlobalTimeout as read at the moment of the call.
        /// </summary>
        public IDisposableRequest PreventIdle(RequestExcuse excuse)
        {
            return PreventIdle(GlobalTimeout, excuse);
        }

        /// <summary>
        /// Creates an action that prevents idle while loading and releases that request when no longer loading.
        /// </summary>
        /// <returns>An Action that creates a request with the given excuse when loading starts and disposes it when loading ends.</returns>
        public Action<bool, RequestExcuse> PreventIdleAction()
        {
            // Holds at most one request at a time. A sequence true, true, false creates a single
            // request and disposes it once; false with nothing open does nothing.
            IDisposable preventor = null;
            object preventorLock = new object();

            return (isLoading, excuse) =>
            {
                lock (preventorLock)
                {
                    if (isLoading)
                    {
                        if (preventor == null)
                            preventor = PreventIdle(excuse);
                    }
                    else
                    {
                        if (preventor != null)
                        {
                            preventor.Dispose();
                            preventor = null;
                        }
                    }
                }
            };
        }

        public void LoadOnEvent<TDelegate>(Func<Action<bool, RequestExcuse>, TDelegate> convert, Action<TDelegate> addHandler)
        {
            // Each call builds its own action, so every subscription keeps an independent request.
            var action = PreventIdleAction();

            addHandler(convert(action));
        }

        private void PreventIdleRequestPile_Any(object sender, RequestExcuse excuse)
        {
            lock (StateLocker)
            {
                // Recorded before the state flips, so the IdleChanged raised inside SetIsIdle
                // carries this excuse.
                LatestExcuse = excuse;
                IsIdle = false;
            }
        }

        private void PreventIdleRequestPile_Empty(object sender, EventArgs e)
        {
            lock (StateLocker)
            {
                IsIdle = true;
            }
        }

        /// <summary>
        /// Raises events only when the value actually changes; setting the same value twice does
        /// nothing. IdleChanged always fires before LoadingStarted or LoadingCompleted.
        /// </summary>
        private void SetIsIdle(bool value)
        {
            lock (StateLocker)
            {
                if (_IsIdle != value)
                {
                    _IsIdle = value;

                    IdleChanged?.Invoke(this, new IdleChangedEventArgs(value, LatestExcuse));
                    if (_IsIdle)
                        LoadingCompleted?.Invoke(this, EventArgs.Empty);
                    else
                        LoadingStarted?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public void DoWhenIdle(Action action)
        {
            DoWhen(true, action);
        }

        public void DoWhenLoading(Action action)
        {
            DoWhen(false, action);
        }

        /// <summary>
        /// If the state already matches, action runs at once on the caller's thread, still under
        /// the lock. Otherwise a one-shot handler waits for the next IdleChanged. Since that event
        /// fires only on a change, it must be to the requested state, and the handler unsubscribes
        /// itself before running action.
        /// </summary>
        private void DoWhen(bool idle, Action action)
        {
            lock (StateLocker)
            {
                if (IsIdle == idle)
                {
                    action();
                    return;
                }

                EventHandler<IdleChangedEventArgs> handler = null;
                handler = (s, e) =>
                {
                    IdleChanged -= handler;
                    action();
                };

                IdleChanged += handler;
            }
        }

        /// <summary>
        /// A response based on the user's settings for a timeout under which the browser considers itself stuck and goes idle.
        /// </summary>
        public static int GetEmergencyTimeout(int userGlobalTimeout)
        {
            // For example, 0 or a negative value gives 300000 ms, and 60000 gives 90000 ms.
            if(userGlobalTimeout <= 0)
                return 5 * 60 * 1000; // 5 min if user sets no timeout at all.

            return userGlobalTimeout + 30000; // add 30 s after user-set timeout.
        }

        /// <summary>
        /// Returns a Task that Completes when browser goes idle.
        /// </summary>
        public Task<WaitResult> WaitForIdle(CancellationToken ct = default(CancellationToken))
        {
            // Returns NoWait when already idle. Otherwise it races the next IdleChanged, which
            // must be the move to idle, against the emergency delay. Cancelling ct cancels the
            // event branch rather than yielding Complete, and the delay itself ignores ct.
            lock (StateLocker)
            {
                if (IsIdle)
                    return Task.FromResult(WaitResult.NoWait);

                return Tasks.WhenAny(
                    Tasks.WaitForEvent<IdleChangedEventArgs>( // Browser becomes idle.
                        (h) => IdleChanged += h,
                        (h) => IdleChanged -= h,
                        ct).ContinueWith((_) => WaitResult.Complete, TaskContinuationOptions.OnlyOnRanToCompletion),
                    Task.Delay(GetEmergencyTimeout(GlobalTimeout)).ContinueWith((_) => WaitResult.TimeOut));// Emergency time out.
            }
        }
    }
}
