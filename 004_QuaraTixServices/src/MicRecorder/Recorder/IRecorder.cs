/*
 * Controls a disposable recorder: choose its input device, start and stop it, and ask whether it
 * is recording.
 */
using QuaraTix.Models.AudioSettings;
using System;

namespace QuaraTix.Services.MicRecorder.Recorder
{
    public interface IRecorder : IDisposable
    {
        bool IsRecording();
        void Start();
        void Stop();
        void SetInputDevice(AudioDevice device);
    }
}
