namespace QuaraTix.Services.SonarDevices;

/// <summary>
/// A service for monitoring sonar device usages.
/// </summary>
public interface ISonarDeviceUsageMonitoringService
{
    /// <summary>
    /// Starts monitoring of a sonar device usages.
    /// </summary>
    void Start();

    /// <summary>
    /// Stops monitoring of a sonar device usages.
    /// </summary>
    void Stop();
}
