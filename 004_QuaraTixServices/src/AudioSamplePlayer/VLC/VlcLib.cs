namespace QuaraTix.Services.AudioSamplePlayer.VLC
{
    using System;
    using System.Text.RegularExpressions;
    using LibVLCSharp.Shared;
    using QuaraTix.Logging;
    using QuaraTix.Logging.Extensions;

    /// <inheritdoc/>
    public class VlcLib : IVlcLib, IDisposable
    {
        private readonly ILogger _logger;
        /// <summary>
        /// The field initializer runs before the constructor body, so native LibVLC loads before
        /// the logger is checked.
        /// </summary>
        private readonly LibVLC _libVLC = new LibVLC("--input-repeat=65535");
        /// <summary>
        /// The one-second timeout bounds each match, and a timeout is caught by the log handler.
        /// </summary>
        private readonly Regex _optionDoesNotExistErrorRegex = new ("option (.*) does not exist", RegexOptions.None, TimeSpan.FromSeconds(1));
        private bool _disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="VlcLib"/> class.
        /// </summary>
        /// <param name="logger">Write into log file.</param>
        /// <exception cref="InvalidOperationException">Thrown when the native libVLC libraries are not loaded.</exception>
        public VlcLib(ILogger logger) {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            _libVLC.Log += OnLibVLC_Log;
        }

        private void OnLibVLC_Log(object sender, LogEventArgs e)
        {
            // Exceptions from the regex or the logger stop here, so none leaves the LibVLC log
            // callback.
            try
            {
                // Options that are not present on every LibVLC version often spawn error entries.
                // This filters out these log entries into debug logs.
                if (e.Level != LogLevel.Error || _optionDoesNotExistErrorRegex.Match(e.Message).Success)
                {
                    _logger.Debug($"libVLC log: {e.FormattedLog}");
                }
                else
                {
                    // Only error entries that don't match the option pattern reach Information.
                    _logger.Information($"libVLC log: {e.FormattedLog}");
                }
            }
            catch
            {
            }
        }

        /// <inheritdoc/>
        public LibVLC GetLibVLC()
        {
            // Every call returns the same instance, and this class disposes it.
            return _libVLC;
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose of all resources used.
        /// </summary>
        /// <param name="disposing">Indicator if managed or non-managed resources are to be disposed of.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls do nothing.
            if (!_disposed)
            {
                if (disposing)
                {
                    _libVLC.Dispose();
                }

                _disposed = true;
            }
        }
    }
}
