/*
 * Declares a disposable recorder whose StartRecord returns a bool and which exposes IsRecording.
 */
using QuaraTix.Services.AudioSamples.Vlc;
using System;

namespace QuaraTix.Services.AudioSamples.Recorders;

public interface IMicRecorder : IDisposable
{
    bool IsRecording { get; }

    bool StartRecord();

    void StopRecord();
}
