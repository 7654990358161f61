/*
 * Declares a disposable recorder that records from a chosen IMMDevice input and reports whether it
 * is recording.
 */
using QuaraTix.Interop.Services.Interfaces;
using System;

namespace QuaraTix.Services.MicRecorder
{
    public interface IRecorder : IDisposable
    {
        bool IsRecording();
        void Start();
        void Stop();
        void SetInputDevice(IMMDevice device);
    }
}
