/*
 * Declares a disposable manager whose every member takes a DeviceRole, covering the sample,
 * playback commands, a playing flag and the played duration for that role.
 */
using QuaraTix.Models.AudioSettings;
using QuaraTix.Services.AudioSamples.Providers;
using System;

namespace QuaraTix.Services.AudioSamples.Players.Managers;

public interface IPlayerManager : IDisposable
{
    void Play(DeviceRole deviceRole);

    void Pause(DeviceRole deviceRole);

    void Stop(DeviceRole deviceRole);

    void SetAudioSample(DeviceRole deviceRole, AudioSampleFile sample);

    bool IsPlaying(DeviceRole deviceRole);

    TimeSpan GetPlayedDuration(DeviceRole deviceRole);

    AudioSampleFile GetSample(DeviceRole deviceRole);
}
