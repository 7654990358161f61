/*
 * Owns the LibVLC instance handed out by GetLibVLC, which the player and recorder wrappers build
 * their media from, and forwards libVLC's log output to the app logger. The instance is created
 * with the --input-repeat option, so media replays on its own, and is released when this object is
 * disposed.
 */
using System;
using System.Text.RegularExpressions;
using LibVLCSharp.Shared;
using QuaraTix.Logging;

namespace QuaraTix.Services.AudioSamples.Vlc
{
    public class VlcLib : IVlcLib, IDisposable
    {
        readonly ILogger _logger;
        readonly LibVLC _libVLC = new(new[] { "--input-repeat=65535"});
        /// <summary>
        /// The one-second match timeout bounds how long the regex may spend on any single log line.
        /// </summary>
        readonly Regex _optionDoesNotExistErrorRegex = new Regex("option (.*) does not exist", RegexOptions.None, TimeSpan.FromSeconds(1));

        bool _disposed;

        public VlcLib(ILogger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _libVLC.Log += OnLibVLC_Log;
        }

        private void OnLibVLC_Log(object sender, LogEventArgs e)
        {
            // Any exception here, including a regex timeout, is ignored, so the libVLC log
            // callback never throws.
            try
            {
                // Errors are logged at information level unless they say an option does not exist.
                // Those errors, like every other level, go to debug. Example: an error reading
                // 'option foo does not exist' is logged at debug.
                if (e.Level == LogLevel.Error && !_optionDoesNotExistErrorRegex.Match(e.Message).Success)
                {
                    _logger.Information($"libVLC log: {e.FormattedLog}");
                }
                else
                {
                    _logger.Debug($"libVLC log: {e.FormattedLog}");
                }
            }
            catch
            {

            }
        }

        public LibVLC GetLibVLC()
        {
            return _libVLC;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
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
