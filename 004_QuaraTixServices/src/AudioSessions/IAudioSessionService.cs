/*
 * Declares SessionOpened and SessionClosed events, Register and Unregister calls, and three
 * queries: audio sessions grouped by device, the sessions of one device, and the device ids a
 * process uses.
 */
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.DeviceRouting;
using QuaraTix.Models.Events.AudioSessions;
using System;
using System.Collections.Generic;

namespace QuaraTix.Services.AudioSessions;

public interface IAudioSessionService
{
    event EventHandler<AudioSessionEventArgs> SessionOpened;

    event EventHandler<AudioSessionEventArgs> SessionClosed;

    void Register();

    void Unregister();

    IEnumerable<KeyValuePair<AudioDevice, IEnumerable<AudioSession>>> GetDevicesAudioSessions(bool onlySteelSeriesVAD, bool removeSteelSeriesVAD);

    IEnumerable<AudioSession> GetDeviceAudioSessions(string deviceId);

    IEnumerable<string> GetProcessDeviceIds(int processId);
}
