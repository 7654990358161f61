/*
 * Tries to set a target device by name for a data flow and returns whether it succeeded.
 */
using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Services.Redirections;

public interface ISteelSeriesRedirectionService
{
    bool TrySetTargetDevice(string deviceName, DeviceDataFlow dataflow);
}
