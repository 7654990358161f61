/*
 * Declares a disposable recorder controlled only by Start and Stop.
 */
using System;

namespace QuaraTix.Services.AudioSamples.Vlc;

public interface IVlcRecorder : IDisposable
{
    void Start();

    void Stop();
}
