/*
 * Gives static logging entry points that forward to the ILogger held in the shared Unity
 * container. Each call first resolves and caches that logger if none is cached, so the first call
 * must come after ConfigureLogging has registered one. CleanupLogger drops the cache, so the next
 * call resolves again and picks up a newer registration.
 */
using QuaraTix.IoC.UnityRegistration;
using QuaraTix.Models.Exceptions;
using Unity;

namespace QuaraTix.Logging
{
    public static class NativeLogger
    {
        private static readonly IUnityContainer _container = UnityRegistrationUtilities.GetConfiguredContainer();
        /// <summary>
        /// Null until first use and again after CleanupLogger.
        /// </summary>
        private static ILogger _logger;

        /// <summary>
        ///     Log an informational message
        /// </summary>
        public static void Information(string logMsg)
        {
            ValidateAndResolveLogger();

            _logger.Information(logMsg);
        }

        /// <summary>
        /// The exception overloads here accept only NativeException.
        /// </summary>
        public static void Error(NativeException ex, string logMsg)
        {
            ValidateAndResolveLogger();

            _logger.Error(ex, logMsg);
        }

        public static void Error(string logMsg)
        {
            ValidateAndResolveLogger();

            _logger.Error(logMsg);
        }

        public static void Debug(string logMsg)
        {
            ValidateAndResolveLogger();

            _logger.Debug(logMsg);
        }

        public static void Debug(NativeException ex, string logMsg)
        {
            ValidateAndResolveLogger();

            _logger.Debug(ex, logMsg);
        }

        public static void Fatal(string logMsg)
        {
            ValidateAndResolveLogger();

            _logger.Fatal(logMsg);
        }

        public static void Warning(NativeException ex, string logMsg)
        {
            ValidateAndResolveLogger();

            _logger.Warning(ex, logMsg);
        }

        public static void Warning(string logMsg)
        {
            ValidateAndResolveLogger();

            _logger.Warning(logMsg);
        }

        public static void CleanupLogger()
        {
            _logger = null;
        }

        private static void ValidateAndResolveLogger()
        {
            // Resolving an unregistered interface fails in Unity, so logging before
            // ConfigureLogging throws here rather than being skipped.
            if (_logger == null) _logger = _container.Resolve<ILogger>();
        }
    }
}
