using System;

namespace GG.Services.SubApps.ProcessManager
{
    public class ProcessOutputEventArgs : EventArgs
    {
        public required string ProcessName { get; set; }
        public required string Line { get; set; }
        public bool IsStdErr { get; set; }
    }

    /// <summary>
    /// Raised when a hosted process exits. RetryCount is how many restarts have already been made
    /// for this run.
    /// </summary>
    public class ProcessEndedEventArgs : EventArgs
    {
        public required string SubAppName { get; set; }
        public int ExitCode { get; set; }
        /// <summary>
        /// These are passed back to HostProcess on restart, so retries keep the original arguments.
        /// </summary>
        public string[] AdditionalArgs { get; set; }
        public int RetryCount { get; set; }
    }
}
