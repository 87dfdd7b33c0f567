using System;

namespace Utilities
{
    /// <summary>
    /// A value or an error.
    /// </summary>
    public interface IErrorMonad<T>
    {
        T Value { get; }
        Exception Error { get; }
    }

    public static class ErrorMonad
    {
        public static IErrorMonad<T> Unit<T>(T value)
        {
            return new Result<T>(value, null);
        }

        public static IErrorMonad<T> Error<T>(Exception error)
        {
            return new Result<T>(default(T), error);
        }

        private class Result<T> : IErrorMonad<T>
        {
            public T Value { get; }
            public Exception Error { get; }

            public Result(T value, Exception error)
            {
                Value = value;
                Error = error;
            }
        }
    }

    public interface IPromise
    {
        int Id { get; }
    }
}
