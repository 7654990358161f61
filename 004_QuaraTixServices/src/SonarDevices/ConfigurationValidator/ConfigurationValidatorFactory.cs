/*
 * Maps an audio device to the validator for its role: ChatRender, Game and ChatCapture each get
 * their own validator over the same device, any other role such as Media throws
 * ArgumentOutOfRangeException, and null throws ArgumentNullException.
 */
using QuaraTix.Models.AudioSettings;
using QuaraTix.Services.SonarDevices.ConfigurationValidator.SonarDeviceValidator;

namespace QuaraTix.Services.SonarDevices.ConfigurationValidator;

public class ConfigurationValidatorFactory : IConfigurationValidatorFactory
{
    public ISonarDeviceValidator Create(AudioDevice device)
    {
        ArgumentNullException.ThrowIfNull(device);

        return device.Role switch
        {
            DeviceRole.ChatRender => new ChatRenderValidator(device),
            DeviceRole.Game => new GameValidator(device),
            DeviceRole.ChatCapture => new ChatCaptureValidator(device),
            _ => throw new ArgumentOutOfRangeException(nameof(device))
        };
    }
}
