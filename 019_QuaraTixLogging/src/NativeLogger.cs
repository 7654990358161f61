/*
 * Static facade that lets code without an injected logger write log entries. Initialize stores
 * only a factory. The logger is built on first use through Lazy. Before Initialize, or after
 * CleanupLogger, every logging call is silently skipped.
 */
using System;
using QuaraTix.Models.Exceptions;

namespace QuaraTix.Logging
{
    public static class NativeLogger
    {
        private static Lazy<ILogger> _lazyLogger;

        /// <summary>
        /// Yields null when no factory is stored, so each ?. call below skips the log.
        /// </summary>
        private static ILogger Logger => _lazyLogger?.Value;

        /// <summary>
        /// Later calls are ignored while a factory is stored. Call CleanupLogger first to replace
        /// the factory.
        /// </summary>
        public static void Initialize(Func<ILogger> createLogger)
        {
            if (_lazyLogger == null)
            {
                _lazyLogger = new Lazy<ILogger>(createLogger);
            }
        }

        public static void Information(string logMsg)
        {
            Logger?.Information(logMsg);
        }

        public static void Error(NativeException ex, string logMsg)
        {
            Logger?.Error(ex, logMsg);
        }

        public static void Error(string logMsg)
        {
            Logger?.Error(logMsg);
        }

        public static void Debug(string logMsg)
        {
            Logger?.Debug(logMsg);
        }

        public static void Debug(NativeException ex, string logMsg)
        {
            Logger?.Debug(ex, logMsg);
        }

        public static void Fatal(string logMsg)
        {
            Logger?.Fatal(logMsg);
        }

        public static void Warning(NativeException ex, string logMsg)
        {
            Logger?.Warning(ex, logMsg);
        }

        public static void Warning(string logMsg)
        {
            Logger?.Warning(logMsg);
        }

        /// <summary>
        /// Drops the reference without disposing anything. Subsequent log calls do nothing until
        /// Initialize runs again.
        /// </summary>
        public static void CleanupLogger()
        {
            _lazyLogger = null;
        }
    }
}
