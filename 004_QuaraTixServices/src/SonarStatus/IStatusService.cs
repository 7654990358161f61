using QuaraTix.Models.Events.Status;

namespace QuaraTix.Services.SonarStatus;

/// <summary>
/// A service for getting status.
/// </summary>
public interface IStatusService
{
    /// <summary>
    /// Gets or sets a state of the status service.
    /// </summary>
    bool IsEnabled { get; set; }

    /// <summary>
    /// Gets socket service status.
    /// </summary>
    /// <returns>An socket service status.</returns>
    AppStatus GetStatus();

    /// <summary>
    /// Sends a socket service status.
    /// </summary>
    void SendStatus();

    /// <summary>
    /// Starts a socket service status event monitoring.
    /// </summary>
    void StartEventMonitoring();

    /// <summary>
    /// Stops a socket service status event monitoring.
    /// </summary>
    void StopEventMonitoring();
}
