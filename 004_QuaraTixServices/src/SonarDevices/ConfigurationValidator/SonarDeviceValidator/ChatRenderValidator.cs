/*
 * Checks that a chat render device is active, has the ChatRender role and has the Multimedia flag
 * set in DefaultRole; other default role flags may also be set, since only that bit is tested.
 */
using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Services.SonarDevices.ConfigurationValidator.SonarDeviceValidator;

public class ChatRenderValidator(AudioDevice device) : ISonarDeviceValidator
{
    private const DeviceRole Role = DeviceRole.ChatRender;
    private const DeviceDefaultRoles DefaultRole = DeviceDefaultRoles.Multimedia;
    private readonly AudioDevice _device = device ?? throw new ArgumentNullException(nameof(device));

    public virtual bool IsValid()
    {
        return _device.State == State.Active
               && _device.Role == DeviceRole.ChatRender
               && (_device.DefaultRole & DeviceDefaultRoles.Multimedia) != 0;
    }
}
