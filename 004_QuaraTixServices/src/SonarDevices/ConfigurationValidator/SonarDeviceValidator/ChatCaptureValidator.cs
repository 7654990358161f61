/*
 * Checks that a chat capture device is active and has the ChatCapture role; a device with capture
 * data flow must also have DefaultRole exactly equal to All, while any other flow passes whatever
 * its default role.
 */
using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Services.SonarDevices.ConfigurationValidator.SonarDeviceValidator;

public class ChatCaptureValidator(AudioDevice device) : ISonarDeviceValidator
{
    private const DeviceRole Role = DeviceRole.ChatCapture;
    private readonly AudioDevice _device = device ?? throw new ArgumentNullException(nameof(device));

    public virtual bool IsValid()
    {
        return _device.State == State.Active
               && _device.Role == DeviceRole.ChatCapture
               && (_device.DataFlow != DeviceDataFlow.Capture || _device.DefaultRole == DeviceDefaultRoles.All);
    }
}
