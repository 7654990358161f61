namespace QuaraTix.Services.SonarDevices.ConfigurationValidator.SonarDeviceValidator;

/// <summary>
/// A validator of a sonar device.
/// </summary>
public interface ISonarDeviceValidator
{
    /// <summary>
    /// Gets a determination of a sonar device validity.
    /// </summary>
    /// <returns>True if the device is valid, otherwise false.</returns>
    bool IsValid();
}
