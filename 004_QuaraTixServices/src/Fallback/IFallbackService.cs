/*
 * Exposes fallback as one disposable service: three toggles, onboarding setup, and edits to the
 * per-role fallback lists. Each edit returns the resulting list, either for one role or as
 * role-keyed pairs for the "All" variants, so a caller can refresh its view from the return value
 * without a separate read. SetNextDevice and SetPreviousDevice move a role to another fallback
 * device and return that device.
 */
using System;
using System.Collections.Generic;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Fallback;

namespace QuaraTix.Services.Fallback;

/// <summary>
/// Because it derives from IDisposable, its owner should call Dispose when finished with it.
/// </summary>
public interface IFallbackService : IDisposable
{
    bool IsEnabled { get; set; }
    bool IsWirelessTriggerEnabled { get; set; }
    bool IsFallbackOnRebootEnabled { get; set; }
    void SetupOnboardingDevices(IDictionary<DeviceRole, string> devices);
    IEnumerable<KeyValuePair<DeviceRole, IEnumerable<ExtendedFallbackDeviceData>>> GetFallbackDevices();
    IEnumerable<ExtendedFallbackDeviceData> ExcludeDevice(DeviceRole role, string deviceId);
    IEnumerable<ExtendedFallbackDeviceData> IncludeDevice(DeviceRole role, string sourceDeviceId, string destinationDeviceId);
    IEnumerable<KeyValuePair<DeviceRole, IEnumerable<ExtendedFallbackDeviceData>>> ExcludeDeviceFromAll(string deviceId);
    IEnumerable<KeyValuePair<DeviceRole, IEnumerable<ExtendedFallbackDeviceData>>> IncludeDeviceInAll(string sourceDeviceId, string destinationDeviceId);
    IEnumerable<ExtendedFallbackDeviceData> SetDevicePosition(DeviceRole role, string sourceDeviceId, string destinationDeviceId);
    IEnumerable<KeyValuePair<DeviceRole, IEnumerable<ExtendedFallbackDeviceData>>> SetDevicePositionInAll(string sourceDeviceId, string destinationDeviceId);
    IEnumerable<KeyValuePair<DeviceRole, IEnumerable<ExtendedFallbackDeviceData>>> Link(DeviceRole sourceRole);
    FallbackDeviceData SetNextDevice(DeviceRole role);
    FallbackDeviceData SetPreviousDevice(DeviceRole role);
}
