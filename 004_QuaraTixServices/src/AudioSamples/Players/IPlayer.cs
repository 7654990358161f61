/*
 * Declares a disposable player for one settable AudioSampleFile, with play, pause and stop, a
 * PlaybackState query and the elapsed played time.
 */
using QuaraTix.Services.AudioSamples.Providers;
using System;

namespace QuaraTix.Services.AudioSamples.Players
{
    public interface IPlayer : IDisposable
    {
        AudioSampleFile Sample { get; set; }

        void Play();

        void Pause();

        void Stop();

        PlaybackState GetPlaybackState();

        TimeSpan GetPlayedDuration();
    }
}
