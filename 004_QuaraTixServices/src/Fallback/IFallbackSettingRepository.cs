/*
 * Declares persisted fallback settings: four global on/off flags and, for each role, lists of
 * fallback device ids, lists of excluded device ids, and the last selected device id.
 */
using QuaraTix.Models.AudioSettings;
using System.Collections.Generic;

namespace QuaraTix.Services.Fallback
{
    public interface IFallbackSettingRepository
    {
        bool IsEnabled { get; set; }
        bool IsWirelessTriggerEnabled { get; set; }
        bool IsFallbackOnRebootEnabled { get; set; }
        bool IsFallbackLinkAllEnabled { get; set; }
        List<string> GetFallbackDevices(DeviceRole role);
        List<string> GetFallbackExcludedDevices(DeviceRole role);
        void SetFallbackDevices(DeviceRole role, List<string> devices);
        string GetLastSelectedDeviceId(DeviceRole role);
        void SetLastSelectedDeviceId(DeviceRole role, string deviceId);
        void SetExcludedDevices(DeviceRole role, List<string> devices);
    }
}
