/*
 * Supplies the LibVLC instance that VlcPlayer and VlcRecorder create Media with.
 */
using LibVLCSharp.Shared;
using System;

namespace QuaraTix.Services.AudioSamplePlayer.VLC
{
  public interface IVlcLib : IDisposable
  {
    LibVLC GetLibVLC();
  }
}
