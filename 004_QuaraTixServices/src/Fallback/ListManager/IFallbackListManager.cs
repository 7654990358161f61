/*
 * Keeps the per-role fallback lists. It reads the lists, includes, excludes and reorders devices
 * by id and position, and tracks whether each device is present, active, wirelessly connected and
 * wirelessly supported. FallbackListUpdated carries the DeviceRole whose list changed, so
 * subscribers can refresh only that role. IsHwIdExcluded checks exclusion by hardware id instead
 * of device id.
 */
using System;
using System.Collections.Generic;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Fallback;

namespace QuaraTix.Services.Fallback.ListManager;

public interface IFallbackListManager
{
    event EventHandler<DeviceRole> FallbackListUpdated;
    IEnumerable<DeviceRole> FallbackDeviceRoles { get; }
    IEnumerable<KeyValuePair<DeviceRole, IEnumerable<FallbackDeviceData>>> GetFallbackLists();
    IEnumerable<FallbackDeviceData> GetFallbackDevices(DeviceRole role);
    void IncludeDevice(DeviceRole role, string sourceDeviceId);
    IEnumerable<FallbackDeviceData> Exclude(DeviceRole role, string deviceId);
    /// <summary>
    /// Positions are int indexes. Moving a device to the end has its own call,
    /// SetDevicePositionToLast.
    /// </summary>
    void SetDevicePosition(DeviceRole role, string deviceId, int position);
    void SetDevicePositionToLast(DeviceRole role, string deviceId);
    int GetDevicePosition(DeviceRole role, string id);
    bool AddDevice(string id, bool shouldSyncEngineData);
    void RemoveDevice(string id);
    void SetDeviceActiveState(string id, bool isActive);
    void SetWirelessDeviceConnectedState(string id, bool isConnected);
    void SetWirelessDeviceSupportedState(string id, bool isSupported);
    bool GetWirelessDeviceSupportedState(string id);
    bool IsDeviceExcluded(DeviceRole role, string deviceId);
    void LinkAllRenderRoles(DeviceRole sourceRole);
    bool IsHwIdExcluded(DeviceRole role, string hwId);
}
