/*
 * Wraps a LibVLC instance behind a disposable interface that returns it on request.
 */
using LibVLCSharp.Shared;
using System;

namespace QuaraTix.Services.AudioSamples.Vlc;

public interface IVlcLib : IDisposable
{
    LibVLC GetLibVLC();
}
