/*
 * Checks that a game device is active, has the Game role and has the Console flag among its
 * DefaultRole flags; extra flags do not fail the check, only a missing Console bit does.
 */
using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Services.SonarDevices.ConfigurationValidator.SonarDeviceValidator;

public class GameValidator(AudioDevice device) : ISonarDeviceValidator
{
    private const DeviceRole Role = DeviceRole.Game;
    private const DeviceDefaultRoles DefaultRole = DeviceDefaultRoles.Console;
    private readonly AudioDevice _device = device ?? throw new ArgumentNullException(nameof(device));

    public virtual bool IsValid()
    {
        return _device.State == State.Active
               && _device.Role == DeviceRole.Game
               && (_device.DefaultRole & DeviceDefaultRoles.Console) != 0;
    }
}
