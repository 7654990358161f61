/*
 * Contract for device lookup, validity and activity checks, setting a role's redirection device,
 * and relaying device and redirection events, as AudioDeviceHelper implements it.
 */
using System;
using QuaraTix.Interop.Services.Models;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Events.Redirections;

namespace QuaraTix.Services.Fallback.AudioDeviceHelper
{
    public interface IAudioDeviceHelper
    {
        AudioDevice GetAudioDevice(string id);

        /// <summary>
        /// AudioDeviceHelper returns false for unknown ids and VAD devices.
        /// </summary>
        bool IsValidDevice(string id);

        bool IsActiveDevice(string id);

        void SetRedirectionDeviceId(DeviceRole role, string deviceId);

        event EventHandler<ClassicRedirectionDeviceChangedEventArgs> RedirectionDeviceChanged;

        event EventHandler<DeviceStateEventArgs> DeviceStateEvent;

        event EventHandler<DeviceEventArgs> DeviceAddedEvent;

        event EventHandler<DeviceEventArgs> DeviceRemovedEvent;
    }
}
