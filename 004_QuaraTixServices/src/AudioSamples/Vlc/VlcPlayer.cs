/*
 * Wraps a libVLC MediaPlayer that is bound to one output device and remembers the path of the
 * loaded sample. The constructor and SetMedia both build a Media from the shared LibVLC and the
 * given path. Play, Pause and Stop forward to the player and do nothing once Dispose has cleared
 * it.
 */
using System;
using LibVLCSharp.Shared;

namespace QuaraTix.Services.AudioSamples.Vlc
{
    public class VlcPlayer : IVlcPlayer, IDisposable
    {
        MediaPlayer? _player;
        string _sampleFullPathName;
        bool _disposed;

        public VlcPlayer(IVlcLib libvlc, string sampleFullPathName, string deviceId)
        {
            ArgumentNullException.ThrowIfNull(libvlc);
            using (var media = new Media(libvlc.GetLibVLC(), sampleFullPathName))
            {
                _player = new MediaPlayer(media);
                // The output device is set once by id here; SetMedia keeps the same device.
                _player.SetOutputDevice(deviceId);
                _sampleFullPathName = sampleFullPathName;
            }
        }

        public void Play()
        {
            _player?.Play();
        }

        public void Pause()
        {
            _player?.Pause();
        }

        public void Stop()
        {
            _player?.Stop();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public string GetMediaSamplePath()
        {
            return _sampleFullPathName;
        }

        public void SetMedia(IVlcLib libvlc, string sampleFullPath)
        {
            ArgumentNullException.ThrowIfNull(libvlc);
            using (var media = new Media(libvlc.GetLibVLC(), sampleFullPath))
            {
                // Needs a player that has not been disposed; after Dispose _player is null and
                // this line throws.
                _player!.Media = media;
                // The path is updated only after the media is assigned, so GetMediaSamplePath
                // returns the last path that was set successfully.
                _sampleFullPathName = sampleFullPath;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing && _player is not null)
                {
                    _player.Dispose();
                    _player = null;
                }
                _disposed = true;
            }
        }

    }
}
