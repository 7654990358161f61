/*
 * Disposable scope that logs the end of a timed method to its logger when disposed.
 * TimeAnalysisLogger returns one from TimeAnalysis, so a using block brackets the begin and end
 * entries.
 */
using System;

namespace QuaraTix.Logging
{
    internal class Endlogger : IDisposable
    {
        public string Method { get; set; }
        public ILogger Logger { get; set; }


        private bool _disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes a second Dispose call do nothing, so the end entry is logged only
            // once.
            if (!_disposedValue)
            {
                if (disposing)
                {
                    Logger.TimeAnalysisEnd(Method);
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
