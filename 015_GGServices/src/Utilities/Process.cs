using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace GG.Services.Utilities
{
    /// <summary>
    /// Creates IProcess instances so that tests can replace real processes.
    /// </summary>
    public interface IInjectableProcess
    {
        IProcess NewProcess();
    }

    /// <summary>
    /// The subset of System.Diagnostics.Process that the app uses, so it can be replaced in tests.
    /// </summary>
    public interface IProcess
    {
        ProcessStartInfo StartInfo { get; set; }
        /// <summary>
        /// Must be true for Exited to be raised.
        /// </summary>
        bool EnableRaisingEvents { get; set; }
        int ExitCode { get; }

        event EventHandler Exited;
        event DataReceivedEventHandler OutputDataReceived;
        event DataReceivedEventHandler ErrorDataReceived;

        bool Start();

        void WaitForExit();
        /// <summary>
        /// Returns false if the process has not exited when the timeout ends.
        /// </summary>
        bool WaitForExit(TimeSpan timeout);
        Task WaitForExitAsync(CancellationToken cancellationToken);

        // Stops the associated process immediately.
        void Kill();

        // Stops the associated process and any child processes immediately.
        void Kill(bool entireProcessTree);

        // Begins asynchronous read operations on the redirected StandardOutput stream of the application.
        void BeginOutputReadLine();

        // Begins asynchronous read operations on the redirected StandardError stream of the application.
        void BeginErrorReadLine();
    }
}
