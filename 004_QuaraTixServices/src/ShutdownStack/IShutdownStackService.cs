using QuaraTix.Models.Shutdown;
using System;

namespace QuaraTix.Services.ShutdownStack;

/// <summary>
/// A service for handling an application shut down.
/// </summary>
public interface IShutdownStackService
{
    /// <summary>
    /// Gets the reason of the application shut down.
    /// </summary>
    ShutdownReason Reason { get; }

    /// <summary>
    /// Pushes a callback to be called on a application shutdown.
    /// </summary>
    /// <param name="name">The operation name.</param>
    /// <param name="callback">The calling back to be called on a shutdown.</param>
    void Push(string name, Action callback);

    /// <summary>
    /// Pushes a callback to be called on a application shutdown.
    /// </summary>
    /// <param name="name">The operation name.</param>
    /// <param name="timeout">The timeout which the operation can be called up to.</param>
    /// <param name="callback">The calling back to be called on a shutdown.</param>
    void PushWithTimeout(string name, TimeSpan timeout, Action callback);

    /// <summary>
    /// Starts a application shut down.
    /// </summary>
    /// <param name="reason">The reason of the application shut down.</param>
    /// <param name="shouldIgnoreInDebug">Checks if the invoke shutdown app operation should ignore shut down when application
    /// in debug mode in visual studio or other IDE. Default value is false (do not ignore the operation).</param>
    void Shutdown(ShutdownReason reason, bool shouldIgnoreInDebug = false);

    /// <summary>
    /// Starts a application shut down.
    /// </summary>
    /// <param name="reason">The reason of the application shut down.</param>
    /// <param name="shutdownDetails">Additional details about the application shut down.</param>
    /// <param name="shouldIgnoreInDebug">Checks if the invoke shutdown app operation should ignore shut down when application
    /// in debug mode in visual studio or other IDE. Default value is false (do not ignore the operation).</param>
    void Shutdown(ShutdownReason reason, string shutdownDetails, bool shouldIgnoreInDebug = false);

    /// <summary>
    /// Checks if the app is shutting down.
    /// </summary>
    /// <returns>True is the app is shutting down.</returns>
    bool IsShuttingDown();
}
