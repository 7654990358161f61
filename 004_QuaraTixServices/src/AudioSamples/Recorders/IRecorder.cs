/*
 * Declares a disposable recorder with start, stop, a status query and a settable input
 * AudioDevice.
 */
using QuaraTix.Models.AudioSettings;
using System;

namespace QuaraTix.Services.AudioSamples.Recorders;

public interface IRecorder : IDisposable
{
    bool IsRecording();

    void Start();

    void Stop();

    void SetInputDevice(AudioDevice device);
}
