/*
 * Declares a disposable player whose media is set from an IVlcLib and a file path, with that path
 * readable through GetMediaSamplePath.
 */
using System;

namespace QuaraTix.Services.AudioSamples.Vlc;

public interface IVlcPlayer : IDisposable
{
    void Play();

    void Pause();

    void Stop();

    string GetMediaSamplePath();

    void SetMedia(IVlcLib libvlc, string sampleFullPath);
}
