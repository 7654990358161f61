/*
 * Declares stepping to the next or previous device for a DeviceRole, recording which ActionSource
 * asked.
 */
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.SubAppActions;

namespace QuaraTix.Services.EventActionHandlers.DeviceChange;

public interface IDeviceChangeActionHandler
{
    void SetNextDevice(DeviceRole role, ActionSource source);

    void SetPreviousDevice(DeviceRole role, ActionSource source);
}
