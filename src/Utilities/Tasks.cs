using System;
using System.Threading;
using System.Threading.Tasks;

namespace Utilities
{
    public static class Tasks
    {
        /// <summary>
        /// Lets the task run on unobserved; its failure is swallowed.
        /// </summary>
        public static void Forget(Task task)
        {
            task.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// The result of the first task to finish.
        /// </summary>
        public static async Task<T> WhenAny<T>(params Task<T>[] tasks)
        {
            return await await Task.WhenAny(tasks);
        }

        /// <summary>
        /// Completes with the first event's arguments and unsubscribes; cancelled with the token.
        /// </summary>
        public static Task<T> WaitForEvent<T>(Action<EventHandler<T>> addHandler, Action<EventHandler<T>> removeHandler, CancellationToken ct)
        {
            var source = new TaskCompletionSource<T>();
            EventHandler<T> handler = null;
            handler = (s, e) =>
            {
                removeHandler(handler);
                source.TrySetResult(e);
            };
            addHandler(handler);
            ct.Register(() =>
            {
                removeHandler(handler);
                source.TrySetCanceled();
            });
            return source.Task;
        }
    }

    public static class OneTimeTimer
    {
        /// <summary>
        /// Calls back once after the given milliseconds.
        /// </summary>
        public static Task Start(int milliseconds, Action<Task> callback)
        {
            return Task.Delay(milliseconds).ContinueWith(callback);
        }
    }
}
