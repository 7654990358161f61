/*
 * Contract for querying a role's fallback devices: the full list with next and previous marked,
 * those two picks on their own, and the role's current redirection device id.
 */
using System.Collections.Generic;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Fallback;

namespace QuaraTix.Services.Fallback.DeviceProvider
{
    public interface IFallbackDeviceProvider
    {
        IEnumerable<ExtendedFallbackDeviceData> GetExtendedFallbackDevices(DeviceRole role, bool onlyOnline);

        FallbackDeviceData GetNextAvailableFallbackDevice(DeviceRole role, bool onlyOnline);

        FallbackDeviceData GetPreviousAvailableFallbackDevice(DeviceRole role, bool onlyOnline);

        string GetCurrentRedirectionDeviceId(DeviceRole role);
    }
}
