/*
 * Controls one recording through an IVlcRecorder that Start creates on demand from the VLC
 * library, the target path and the selected device's friendly name. SetInputDevice must be called
 * before Start unless the second constructor supplied a device. Stop stops, disposes and clears
 * the recorder, so the next Start builds a new one with the device current at that time.
 */
using QuaraTix.Models.AudioSettings;
using QuaraTix.Services.AudioSamplePlayer.VLC;

namespace QuaraTix.Services.MicRecorder.Recorder;

public class Recorder : IRecorder
{
    private readonly string _fullPath;
    private readonly IVlcLib _libvlc;
    private AudioDevice _device;
    private bool _disposed;
    private bool _isRecording;
    private IVlcRecorder _recorder;

    public Recorder(
        IVlcLib libvlc,
        string fullPath)
    {
        _libvlc = libvlc ?? throw new ArgumentNullException(nameof(libvlc));
        _fullPath = fullPath ?? throw new ArgumentNullException(nameof(fullPath));
    }

    /// <summary>
    /// Takes a recorder and device that are already built, leaving _libvlc and _fullPath unset.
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
            throw new MemberAccessException("cannot start with a null device");
        }

        // A recorder is built only when none exists, which is true on the first Start and after
        // every Stop.
        if (_recorder == null)
        {
            _recorder = new VlcRecorder(_libvlc, _fullPath, _device.FriendlyName);
        }

        // Calling Start while a recording is running does nothing.
        if (IsRecording()) return;

        _recorder.Start();
        _isRecording = true;
    }

    public void Stop()
    {
        // Does nothing unless a recorder exists and a recording is running.
        if (_recorder == null || !IsRecording()) return;

        _recorder.Stop();
        _recorder.Dispose();
        _recorder = null;

        _isRecording = false;
    }

    public void SetInputDevice(AudioDevice device)
    {
        _device = device ?? throw new ArgumentNullException(nameof(device));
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
                // Dispose managed state (managed objects).
                _recorder?.Dispose();
            }

            _disposed = true;
        }
    }
}
