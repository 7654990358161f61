using QuaraTix.Models.AudioSettings;
using QuaraTix.Services.SonarDevices.ConfigurationValidator.SonarDeviceValidator;

namespace QuaraTix.Services.SonarDevices.ConfigurationValidator;

/// <summary>
/// A factory of a configuration validator.
/// </summary>
public interface IConfigurationValidatorFactory
{
    /// <summary>
    /// Creates the sonar device validator.
    /// </summary>
    /// <param name="device">The audio device to validate.</param>
    /// <returns>An object of configuration validator.</returns>
    ISonarDeviceValidator Create(AudioDevice device);
}
