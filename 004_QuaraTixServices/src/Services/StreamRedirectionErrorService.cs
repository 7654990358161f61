/*
 * Listens for failed redirections on the classic redirection service and tries to re-enable a
 * redirection when one particular routing error code is reported. Register and UnRegister add and
 * remove the single handler, and other error codes are only logged as warnings.
 */
using System;
using System.Threading;
using QuaraTix.Logging;
using QuaraTix.Models.Events.RedirectionError;
using QuaraTix.Models.StreamRedirection;
using QuaraTix.Services.Interfaces;

namespace QuaraTix.Services.Services
{
    public class StreamRedirectionErrorService : IStreamRedirectionErrorService
    {
        private const int DefaultMaxRetryCount = 5;

        private readonly IClassicRedirectionService _redirectionService;
        private readonly ILogger _logger;

        public StreamRedirectionErrorService(IClassicRedirectionService redirectionService, ILogger logger)
        {
            _redirectionService = redirectionService ?? throw new ArgumentNullException(nameof(redirectionService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public void Register()
        {
            using var timeAnalysisLog = _logger.TimeAnalysis();
            _redirectionService.RedirectionFailed += OnRedirectionError;
        }

        public void UnRegister()
        {
            using var timeAnalysisLog = _logger.TimeAnalysis();
            _redirectionService.RedirectionFailed -= OnRedirectionError;
        }

        private void OnRedirectionError(object sender, RedirectionErrorEventArgs e)
        {
            // Throwing inside the event handler sends the exception back to whatever raised
            // RedirectionFailed.
            if (e.Redirection == RedirectionId.Game)
            {
                throw new ArgumentException("Game redirection error cannot be handled");
            }

            // Only this exact code triggers the restart path; every other code falls through to
            // the warning.
            if ((int)e.RoutingError == -2004287484)
            {
                OnDeviceInvalidated(e.Redirection);
                return;
            }

            _logger.Warning($"Unhandled redirection error {e.RoutingError}");
        }

        private void OnDeviceInvalidated(RedirectionId redirection)
        {
            int iterations = 0;
            // Each pass checks IsEnabled first, so a redirection that is already on ends the loop
            // without any attempt. A successful SetEnabled is followed straight away by another
            // check, and only a failed one waits 100 ms. At most five SetEnabled calls are made.
            for (; iterations < DefaultMaxRetryCount && !_redirectionService.IsEnabled(redirection); iterations++)
            {
                try
                {
                    _redirectionService.SetEnabled(redirection, true);
                }
                catch (Exception)
                {
                    // If the device changed, there might be an existing error
                    // So we need to wait that the device is initialized correctly
                    Thread.Sleep(100);
                }
            }

            // Logged when the loop used up all five passes.
            if (iterations == DefaultMaxRetryCount)
            {
                _logger.Warning($"{redirection} redirection has failed to restart after 5 attempts");
            }
        }
    }
}
