/*
 * Persists fallback settings per DeviceRole: ordered device id lists, excluded device ids,
 * excluded hardware ids and the last selected device, plus three feature toggles. Two events
 * announce changes to the enabled and wireless-trigger toggles; the reboot toggle has no event of
 * its own.
 */
using System;
using System.Collections.Generic;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Fallback;

namespace QuaraTix.Services.Fallback.SettingRepository;

public interface IFallbackSettingRepository
{
    List<string> GetFallbackDevices(DeviceRole role);
    List<string> GetFallbackExcludedDevices(DeviceRole role);
    void SetFallbackDevices(DeviceRole role, List<string> devices);
    LastSelectedDevice GetLastSelectedDevice(DeviceRole role);
    /// <summary>
    /// All three values are nullable, so a last selection can be recorded without an id, a hardware
    /// id or a name.
    /// </summary>
    void SetLastSelectedDevice(DeviceRole role, string? deviceId, string? hwid, string? name);
    void SetExcludedDevices(DeviceRole role, List<string> devices);
    List<string> GetExcludedHwIds(DeviceRole role);
    void SetExcludedHwIds(DeviceRole role, List<string> hwIds);
    void StoreExcludedHwId(DeviceRole role, string hwId);
    void RemoveExcludedHwId(DeviceRole role, string hwId);
    bool IsEnabled { get; set; }
    bool IsWirelessTriggerEnabled { get; set; }
    bool IsFallbackOnRebootEnabled { get; set; }
    event EventHandler? FallbackEnableStateChanged;
    event EventHandler? FallbackWirelessTriggerEnableStateChanged;
}
