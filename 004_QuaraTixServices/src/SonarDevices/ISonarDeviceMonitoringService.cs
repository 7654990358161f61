namespace QuaraTix.Services.SonarDevices;

/// <summary>
/// Manage all aspects of the Sonar Endpoint
/// </summary>
public interface ISonarDeviceMonitoringService
{
    /// <summary>
    /// Shutdown the Device Monitoring service
    /// </summary>
    void Shutdown();
}
