namespace QuaraTix.Services.SonarDevices;

/// <summary>
/// Manage the communication between the controller and sonar. 
/// Will create events that the controller should subscribe to.
/// </summary>
public interface ISonarDeviceConfigurationService
{
    /// <summary>
    /// Starts monitoring of the sonar device events.
    /// </summary>
    void StartEventsMonitoring();

    /// <summary>
    /// Using to ensure that all devices are configured correctly.
    /// </summary>
    void Configure();
}
