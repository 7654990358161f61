/*
 * Records from an input device into a fixed file path through a VLC recorder. SetInputDevice must
 * be called before Start, either directly or through the test constructor. The VLC recorder is
 * created on Start and disposed on Stop, so each recording session gets a new one using the device
 * set at that moment.
 */
using System;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Services.AudioSamples.Vlc;

namespace QuaraTix.Services.AudioSamples.Recorders;

public class Recorder : IRecorder
{
    private readonly string _fullPath;
    private readonly IVlcLib _libvlc;
    private AudioDevice _device;
    private bool _disposed;
    private bool _isRecording;
    private IVlcRecorder _recorder;

    public Recorder(IVlcLib libvlc, string fullPath)
    {
        _libvlc = libvlc ?? throw new ArgumentNullException(nameof(libvlc));
        _fullPath = fullPath ?? throw new ArgumentNullException(nameof(fullPath));
    }

    /// <summary>
    /// Supplies a ready recorder and device; no library or path is set, so only the injected
    /// recorder can be used.
    /// </summary>
    public Recorder(IVlcRecorder testRecorder, AudioDevice device)
    {
        _recorder = testRecorder;
        _device = device;
    }

    public bool IsRecording()
    {
        return _isRecording;
    }

    public void Start()
    {
        if (_device == null)
        {
            // Start without a device throws MemberAccessException and creates no recorder.
            throw new MemberAccessException("cannot start with a null device");
        }

        if (_recorder == null)
        {
            // The device is passed by FriendlyName, while Player passes the device ID.
            _recorder = new VlcRecorder(_libvlc, _fullPath, _device.FriendlyName);
        }

        // Calling Start again while recording does nothing, so it neither restarts nor switches
        // device.
        if (!IsRecording())
        {
            _recorder.Start();
            _isRecording = true;
        }
    }

    public void Stop()
    {
        // Stop does nothing unless recording. A device changed during recording takes effect only
        // after this disposal, at the next Start.
        if (_recorder != null && IsRecording())
        {
            _recorder.Stop();
            _recorder.Dispose();
            _recorder = null;
            _isRecording = false;
        }
    }

    public void SetInputDevice(AudioDevice device)
    {
        _device = device ?? throw new ArgumentNullException(nameof(device));
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                // Disposes any live recorder but leaves _isRecording unchanged.
                _recorder?.Dispose();
            }

            _disposed = true;
        }
    }
}
