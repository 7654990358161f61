using QuaraTix.Models.Events.Status;

namespace QuaraTix.Services.Interfaces;

/// <summary>
/// Service handling the webserver endpoint status events and the SSE.
/// </summary>
public interface IStatusService
{
    /// <summary>
    /// Gets a value indicating whether this <see cref="IStatusService"/> is enabled.
    /// </summary>
    /// <value>
    ///   <c>true</c> if enabled; otherwise, <c>false</c>.
    /// </value>
    bool IsEnabled { get; set; }

    /// <summary>
    /// Request current status of the application.
    /// </summary>
    /// <returns>A QuaraTix App status.</returns>
    AppStatus GetStatus();

    /// <summary>
    /// Sends the GGWS status endpoint event to GG.
    /// </summary>
    void SendStatus();

    /// <summary>
    /// Registers to events from related subapp to force GGWS status endpoint update.
    /// </summary>
    void StartEventMonitoring();

    /// <summary>
    /// Unregister delegates to stop event monitoring.
    /// </summary>
    void StopEventMonitoring();
}
