/*
 * Captures audio from a device through a shared-mode audio client in event-driven mode. A
 * background thread passes each non-silent packet to DataAvailable subscribers. Start opens the
 * device, initializes the client in the caller's format and launches the thread. The thread waits
 * on the frame event, then drains every available packet. Stop clears the flag, joins the thread,
 * then stops and releases the client. Render devices are opened in loopback, so they record what
 * is being played.
 */
using QuaraTix.Interop.Services.Interfaces.MMDeviceAPI;
using QuaraTix.Interop.Services.Interfaces.StreamRedirection;
using QuaraTix.Interop.Services.Models;
using QuaraTix.Interop.Services.MMDeviceAPI;
using System;
using System.Threading;

namespace QuaraTix.Interop.Services.Services.StreamRedirection;

public class DeviceRecorder : IDeviceRecorder
{
    public delegate void CaptureDataAvailableHandler(ReadOnlySpan<byte> buffer);

    // 1 reftime = 100 nanoseconds
    private const long ReftimesPerMillisec = 10000;

    /// <summary>
    /// Initialize receives this as 100 * 10000 = 1,000,000 reftimes, and the capture thread waits
    /// at most 3 * 100 = 300 ms per cycle.
    /// </summary>
    private readonly int _bufferMilliseconds = 100;

    private readonly IMMDeviceEnumerator _deviceEnumerator;

    private IAudioClient? _audioClient;
    private Thread? _captureThread;

    private EventWaitHandle? _frameEvent;
    /// <summary>
    /// Stop writes this flag on the caller's thread while the capture loop reads it on its own
    /// thread.
    /// </summary>
    private volatile bool _isCapturing;
    private WaveFormat? _waveFormat;

    public DeviceRecorder(IMMDeviceEnumerator deviceEnumerator)
    {
        _deviceEnumerator = deviceEnumerator ?? throw new ArgumentNullException(nameof(deviceEnumerator));
    }

    public event CaptureDataAvailableHandler? DataAvailable;

    public void Start(string deviceId, WaveFormat format)
    {
        if (_isCapturing)
        {
            // A repeated Start while the thread is alive returns here, so the new device ID and
            // format are not applied.
            if (_captureThread?.IsAlive == true) return;

            // The capture thread ended on an error; release the previous client before reopening.
            Stop();
        }

        // This is set before the thread starts so that the loop's first check does not exit at
        // once.
        _isCapturing = true;

        var mmDevice = _deviceEnumerator.GetDevice(deviceId);

        _audioClient = mmDevice.AudioClient;
        _waveFormat= format;

        var streamFlags = AudioClientStreamFlags.EventCallback | AudioClientStreamFlags.AutoConvertPcm | AudioClientStreamFlags.SrcDefaultQuality;

        if (mmDevice.DataFlow == QuaraTix.Models.AudioSettings.DeviceDataFlow.Render)
            streamFlags |= AudioClientStreamFlags.Loopback;

        var sessionFlags = AudioClientSessionFlags.DisplayHide;

        // The session flag shares the stream flags' bit field, so both are merged and cast back
        // for Initialize.
        var streamAndSessionFlags = (uint)streamFlags | (uint)sessionFlags;

        if (mmDevice.DataFlow == QuaraTix.Models.AudioSettings.DeviceDataFlow.Capture)
        {
            _audioClient.SetClientProperties(AudioStreamCategory.Media, false, AudioClientStreamOptions.Raw);
        }

        _audioClient.Initialize(AudioClientShareMode.Shared, (AudioClientStreamFlags)streamAndSessionFlags, _bufferMilliseconds * ReftimesPerMillisec, 0, _waveFormat);

        _frameEvent = new EventWaitHandle(false, EventResetMode.AutoReset);

        // The EventCallback flag makes the client signal this handle each time a buffer is ready,
        // which wakes CaptureThread.
        _audioClient.SetEventHandle(_frameEvent.SafeWaitHandle.DangerousGetHandle()); 
        
        _captureThread = new Thread(CaptureThread)
        {
            IsBackground = true,
            Name = "DeviceRecorder Capture"
        };

        _captureThread.Start();
    }

    public void Stop()
    {
        if (_isCapturing)
        {
            _isCapturing = false;

            // The join comes before the client is released so the loop never touches a released
            // client; it can wait up to the 300 ms timeout.
            _captureThread?.Join();
            _captureThread = null;

            _audioClient?.Stop();
            _audioClient?.Reset();
            _audioClient?.Uninit();
            _audioClient = null;

            _frameEvent?.Dispose();
        }
    }

    private void CaptureThread()
    {
        // Any exception ends the thread silently and leaves _isCapturing true. The next Start sees
        // the dead thread and calls Stop before reopening.
        try
        {
            var captureClient = _audioClient.AudioCaptureClient;

            _audioClient.Start();

            // The timeout makes the loop recheck _isCapturing even when no event arrives, so Stop
            // can end it.
            int millisecondsTimeout = 3 * _bufferMilliseconds;

            while (_isCapturing)
            {
                if (_frameEvent is not null)
                {
                    _frameEvent.WaitOne(millisecondsTimeout, false);
                }

                ReadAvailablePackets(captureClient);
            }
        }
        catch (Exception)
        {
            
        }
    }

    /// <summary>
    /// Drains packets until GetNextPacketSize reports 0, releasing each buffer before asking for
    /// the next one.
    /// </summary>
    internal unsafe void ReadAvailablePackets(IAudioCaptureClient audioCaptureClient)
    {
        var packetLength = audioCaptureClient.GetNextPacketSize();

        while (packetLength > 0)
        {
            IntPtr buffer;
            uint framesAvailable;
            AudioClientBufferFlags flags;

            buffer = audioCaptureClient.GetBuffer(out framesAvailable, out flags);

            // Silent packets are released without raising DataAvailable.
            if ((flags & AudioClientBufferFlags.Silent) == AudioClientBufferFlags.Silent)
            {
                audioCaptureClient.ReleaseBuffer(framesAvailable);
                packetLength = audioCaptureClient.GetNextPacketSize();
                continue;
            }

            // Byte length is frames times block align; for example, 480 frames at block align 8
            // give 3840 bytes. The span points into the client's buffer and is valid only until
            // ReleaseBuffer.
            var capturedBufferBytes = new ReadOnlySpan<byte>((void*)buffer, (int)framesAvailable * _waveFormat!.FormatEx.NBlockAlign);

            DataAvailable?.Invoke(capturedBufferBytes);

            audioCaptureClient.ReleaseBuffer(framesAvailable);

            packetLength = audioCaptureClient.GetNextPacketSize();
        }
    }
}
