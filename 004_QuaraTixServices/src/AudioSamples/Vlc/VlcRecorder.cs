using System;
using System.Threading;
using LibVLCSharp.Shared;

namespace QuaraTix.Services.AudioSamples.Vlc
{
    public class VlcRecorder : IVlcRecorder, IDisposable
    {
        readonly MediaPlayer? _recorder;
        bool _disposed;
        /// <summary>
        /// Starts unset. The buffering callback sets it, and Stop resets it so that the next Start
        /// waits again.
        /// </summary>
        readonly ManualResetEvent _recordingStartedEvent = new ManualResetEvent(false);

        public VlcRecorder(IVlcLib libvlc, string fullPath, string deviceFriendlyName)
        {
            ArgumentNullException.ThrowIfNull(libvlc);
            using (var media = new Media(libvlc.GetLibVLC(), "dshow://", FromType.FromLocation))
            {
                media.AddOption(":dshow-vdev=none");
                media.AddOption($":dshow-adev={deviceFriendlyName}");
                media.AddOption(":live-caching=0");
                // The doubled braces are literal braces in the interpolated string, and the
                // destination path is quoted.
                media.AddOption($":sout=#transcode{{vcodec=none,acodec=vorbis}}:std{{access=file,dst=\"{fullPath}\"}}");
                _recorder = new MediaPlayer(media);
                _recorder.Buffering += RecordBuffering;
            }
        }

        private void RecordBuffering(object? sender, MediaPlayerBufferingEventArgs e)
        {
            // A 100 percent cache with the player running is taken as the sign that recording has
            // begun.
            if (e.Cache == 100.0f && _recorder!.IsPlaying)
            {
                _recordingStartedEvent.Set();
            }
        }

        public void Start()
        {
            _recorder?.Play();
            // The wait result is ignored, so Start returns within 2000 ms whether or not the
            // signal arrived.
            _recordingStartedEvent.WaitOne(TimeSpan.FromMilliseconds(2000));
        }

        public void Stop()
        {
            _recorder?.Stop();
            _recordingStartedEvent.Reset();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _recorder?.Dispose();
                }
                _disposed = true;
            }
        }
    }
}
