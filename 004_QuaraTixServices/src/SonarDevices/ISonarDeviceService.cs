using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Services.SonarDevices;

/// <summary>
/// Manage the communication between the controller and sonar. 
/// Will create events that the controller should subscribe to.
/// </summary>
public interface ISonarDeviceService
{
    /// <summary>
    /// Sets up the classic device configuration; compare DefaultClassicDevices, which is a separate
    /// step.
    /// </summary>
    void SetupClassicDevices();

    void DefaultClassicDevices();

    void DisableAllDevices();

    /// <summary>
    /// Takes only a role, while IsEnabled also takes a data flow, so one call covers every flow of
    /// that role.
    /// </summary>
    void SetEnabled(DeviceRole role, bool isEnabled);

    /// <summary>
    /// Both role and data flow are needed to answer, since the query is per direction.
    /// </summary>
    bool IsEnabled(DeviceRole role, DeviceDataFlow dataFlow);

    /// <summary>
    /// Register the controller with the Sonar Service
    /// </summary>
    void Register();

    /// <summary>
    /// Unregister the controller from the Sonar Service
    /// </summary>
    void Unregister();

    /// <summary>
    /// Verifies that control endpoints are configured.
    /// </summary>
    bool AreEndpointsConfigured();
}
