/*
 * Declares management of per-role fallback device lists: reading lists, including and excluding
 * devices, and moving devices by integer position within a role's list. Active state and wireless
 * connected or supported state are set and read by device id alone, with no role. AddDevice and
 * Exists also work by id only, while LinkAllRenderRoles takes one source role.
 */
using System.Collections.Generic;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Fallback;

namespace QuaraTix.Services.Fallback
{
    public interface IFallbackListManager
    {
        IEnumerable<DeviceRole> FallbackDeviceRoles { get; }
        IEnumerable<KeyValuePair<DeviceRole, IEnumerable<FallbackDeviceData>>> GetFallbackLists();
        IEnumerable<FallbackDeviceData> GetFallbackDevices(DeviceRole role);
        bool Exists(string deviceId);
        void IncludeDevice(DeviceRole role, string sourceDeviceId);
        /// <summary>
        /// Unlike the other mutators, Exclude returns a sequence of FallbackDeviceData.
        /// </summary>
        IEnumerable<FallbackDeviceData> Exclude(DeviceRole role, string deviceId);
        void SetDevicePosition(DeviceRole role, string deviceId, int position);
        void SetDevicePositionToLast(DeviceRole role, string deviceId);
        int GetDevicePosition(DeviceRole role, string id);
        /// <summary>
        /// The reverse of GetDevicePosition: it finds a device by its position in a role's list.
        /// </summary>
        FallbackDeviceData GetDeviceAtPosition(DeviceRole role, int position);
        void PutDeviceOnTopOfActive(DeviceRole role, string deviceId);
        void AddDevice(string deviceId);
        void SetDeviceActiveState(string id, bool isActive);
        void SetWirelessDeviceConnectedState(string id, bool isConnected);
        bool GetWirelessDeviceConnectedState(string id);
        void SetWirelessDeviceSupportedState(string id, bool isSupported);
        bool GetWirelessDeviceSupportedState(string id);
        bool IsDeviceExcluded(DeviceRole role, string deviceId);
        void LinkAllRenderRoles(DeviceRole sourceRole);
    }
}
