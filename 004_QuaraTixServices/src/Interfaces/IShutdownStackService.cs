using QuaraTix.Models.Shutdown;
using System;

namespace QuaraTix.Services.Interfaces
{
    /// <summary>
    /// Callbacks run at shutdown. A timeout can limit how long one callback may take.
    /// </summary>
    public interface IShutdownStackService
    {
        /// <summary>
        /// Gets the reason.
        /// </summary>
        /// <value>
        /// The reason.
        /// </value>
        ShutdownReason Reason { get; }

        /// <summary>
        /// Pushes the specified callback to the stack.
        /// </summary>
        /// <param name="name">The name of the callback.</param>
        /// <param name="callback">The callback.</param>
        void Push(string name, Action callback);

        /// <summary>
        /// Pushes the specified callback with timeout to the stack.
        /// </summary>
        /// <param name="name">The name of the callback.</param>
        /// <param name="timeout">The timeout for the current callback.</param>
        /// <param name="callback">The callback.</param>
        void PushWithTimeout(string name, TimeSpan timeout, Action callback);

        /// <summary>
        /// Starts the shut down.
        /// </summary>
        /// <param name="reason">The reason.</param>
        /// <param name="shouldIgnoreInDebug">When true, the application will be closed without a debug mode in debug.</param>
        void Shutdown(ShutdownReason reason, bool shouldIgnoreInDebug = false);

        /// <summary>
        /// Starts the shut down.
        /// </summary>
        /// <param name="reason">The reason.</param>
        /// <param name="shutdownDetails">The shutdown details.</param>
        /// <param name="shouldIgnoreInDebug">When true, the application will be closed without a debug mode in debug.</param>
        void Shutdown(ShutdownReason reason, string shutdownDetails, bool shouldIgnoreInDebug = false);

        /// <summary>
        /// Determines whether this instance is shutting down.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance is shutting down; otherwise, <c>false</c>.
        /// </returns>
        bool IsShuttingDown();
    }
}
