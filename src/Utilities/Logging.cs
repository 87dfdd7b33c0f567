using System;

namespace Utilities
{
    public enum LogType
    {
        Debug,
        Information,
        Warning
    }

    public interface IThreadLogger
    {
        void Log(LogType type, string message);
    }

    public static class Logger
    {
        public static void Log(IThreadLogger logger, LogType type, string message)
        {
            logger.Log(type, message);
        }
    }

    /// <summary>
    /// Writes one line a message to standard error.
    /// </summary>
    public static class SimpleLog
    {
        public enum Severity
        {
            Message
        }

        public static void Log(string message, Severity severity)
        {
            Console.Error.WriteLine($"{severity}: {message}");
        }
    }
}
