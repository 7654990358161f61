/*
 * Declares the device-side contract for fallback handling: looking up and checking devices by id,
 * reading and setting the redirection device per role, and stepping forward or back through a
 * role's fallback devices. Four events report redirection changes and device state, arrival and
 * removal, so consumers can react to hardware changes.
 */
using System;
using System.Collections.Generic;
using QuaraTix.Interop.Services.Models;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Events.Redirections;
using QuaraTix.Models.Fallback;

namespace QuaraTix.Services.Fallback.DeviceHelper;

public interface IFallbackDeviceHelper
{
    AudioDevice GetAudioDevice(string id);
    bool IsValidDevice(string id);
    bool IsActiveDevice(string id);
    void SetRedirectionDeviceId(DeviceRole role, string deviceId);
    /// <summary>
    /// The return type is nullable, so a role may have no current redirection device and callers
    /// must handle null.
    /// </summary>
    string? GetCurrentRedirectionDeviceId(DeviceRole role);
    IEnumerable<ExtendedFallbackDeviceData> GetExtendedFallbackDevices(DeviceRole role, bool onlyOnline);
    FallbackDeviceData GetNextAvailableFallbackDevice(DeviceRole role, bool onlyOnline);
    FallbackDeviceData GetPreviousAvailableFallbackDevice(DeviceRole role, bool onlyOnline);

    event EventHandler<ClassicRedirectionDeviceChangedEventArgs>? RedirectionDeviceChanged;
    event EventHandler<DeviceStateEventArgs>? DeviceStateEvent;
    event EventHandler<DeviceEventArgs>? DeviceAddedEvent;
    event EventHandler<DeviceEventArgs>? DeviceRemovedEvent;
}
