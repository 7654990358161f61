/*
 * Declares playback control over audio samples for each device role: a sample is assigned to a
 * role, then played, paused or stopped, and the role can be queried for its sample, playing state
 * and elapsed time.
 */
using QuaraTix.Models.AudioSample;
using QuaraTix.Models.AudioSettings;
using System;

namespace QuaraTix.Services.AudioSamplePlayer
{
    public interface IPlayerManager : IDisposable
    {
        void Play(DeviceRole deviceRole);
        void Pause(DeviceRole deviceRole);
        void Stop(DeviceRole deviceRole);
        void SetAudioSample(DeviceRole deviceRole, AudioSample sample);
        bool IsPlaying(DeviceRole deviceRole);
        TimeSpan GetPlayedDuration(DeviceRole deviceRole);
        AudioSample GetSample(DeviceRole deviceRole);
    }
}
