/*
 * Action info that identifies device switch cycling for one device role.
 */
using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Models.SubAppActions.ActionInfo;

public record DeviceSwitchCycling(DeviceRole Role) : IActionInfo;
