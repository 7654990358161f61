/*
 * Plays raw bytes on an audio endpoint chosen by id, in that device's mix format. Start creates
 * the audio client, a ring buffer, an auto-reset event that the client signals, and a background
 * thread. Enqueue returns 0 until Start has created the ring. The thread wakes on the event or
 * after three latency periods and moves whole frames from the ring into the device buffer. Stop
 * ends the loop and joins the thread before it releases the client.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using QuaraTix.Interop.Services.Interfaces.MMDeviceAPI;
using QuaraTix.Interop.Services.MMDeviceAPI;
using QuaraTix.Interop.Services.Models;

namespace QuaraTix.Interop.Services.Services.StreamRedirection;

public class DevicePlayer : Interfaces.StreamRedirection.IDevicePlayer
{
    private readonly IMMDeviceEnumerator _deviceEnumerator;
    private IAudioClient? _audioClient;
    private IAudioRenderClient? _renderClient;
    private WaveFormat? _waveFormat;
    private volatile bool _isPlaying;
    private EventWaitHandle? _frameEvent;
    private Thread? _playThread;
    /// <summary>
    /// Starts at 100 and is replaced by the stream latency reported after initialization, so a
    /// later Start requests that duration.
    /// </summary>
    private int _latencyMilliseconds = 100;
    private CircularByteBuffer? _circularBuffer;
    /// <summary>
    /// Staging array reused across writes and grown only when a larger chunk is needed.
    /// </summary>
    private byte[] _renderBytesToWrite = [];

    public DevicePlayer(IMMDeviceEnumerator deviceEnumerator)
    {
        _deviceEnumerator = deviceEnumerator ?? throw new ArgumentNullException(nameof(deviceEnumerator));
    }

    public void Start(string deviceId)
    {
        if (_isPlaying)
        {
            return;
        }

        var device = _deviceEnumerator.GetDevice(deviceId);
        _audioClient = device.AudioClient;

        _waveFormat = _audioClient.MixFormat;

        // Milliseconds to 100-nanosecond units: 100 ms gives 1,000,000.
        var bufferDuration = _latencyMilliseconds * 10000L;

        // Half a second of audio: a 48 kHz stereo 32-bit float format averages 384,000 bytes per
        // second, giving 192,000 bytes.
        _circularBuffer = new CircularByteBuffer((int)_waveFormat.FormatEx.NAvgBytesPerSec / 2);

        var flagsRaw = unchecked((uint)((int)0x88040000 | (int)AudioClientSessionFlags.DisplayHide));
        _audioClient.SetClientProperties(
            AudioStreamCategory.Media,
            false,
            AudioClientStreamOptions.Raw);

        _audioClient.Initialize(
            AudioClientShareMode.Shared,
            (AudioClientStreamFlags)flagsRaw,
            bufferDuration,
            0L,
            _waveFormat);

        var latencyTicks = _audioClient.StreamLatency;
        if (latencyTicks != 0L)
        {
            _latencyMilliseconds = (int)(latencyTicks / 10000);
        }

        _frameEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
        _audioClient.SetEventHandle(_frameEvent.SafeWaitHandle.DangerousGetHandle());

        _renderClient = _audioClient.AudioRenderClient;

        _playThread = new Thread(PlayThread)
        {
            IsBackground = true,
            Name = @"DevicePlayer"
        };

        _isPlaying = true;
        _playThread.Start();
    }

    public void Stop()
    {
        if (!_isPlaying)
        {
            return;
        }

        // Clearing the flag and joining lets the loop finish its current write before the client
        // is torn down below.
        _isPlaying = false;
        _playThread?.Join();
        _playThread = null;

        _audioClient?.Stop();
        _audioClient?.Reset();
        _audioClient?.Uninit();
        _audioClient = null;
        _renderClient = null;

        _frameEvent?.Dispose();
    }

    public int Enqueue(byte[] buffer, int bytesCount)
    {
        return _circularBuffer?.Write(buffer, 0, bytesCount) ?? 0;
    }

    public WaveFormat? GetMixFormat()
    {
        return _waveFormat;
    }

    private void PlayThread()
    {
        _audioClient!.Start();

        while (_isPlaying)
        {
            _frameEvent?.WaitOne(3 * _latencyMilliseconds, false);
            Write();
        }
    }

    internal void Write()
    {
        // Counts only whole frames: 1,000 buffered bytes with an 8-byte block align give 125
        // frames.
        var availableFrames = _circularBuffer!.Count / _waveFormat!.FormatEx.NBlockAlign;
        while (availableFrames > 0)
        {
            // Free device space is its buffer size minus the frames still queued; when this is
            // zero, the loop stops until the next wake-up.
            var framesAvailable = _audioClient!.BufferSize - _audioClient.CurrentPadding;
            if (framesAvailable <= 0)
            {
                break;
            }

            var framesToWrite = Math.Min(availableFrames, framesAvailable);
            var bytesToRead = framesToWrite * _waveFormat.FormatEx.NBlockAlign;

            if (_renderBytesToWrite.Length < bytesToRead)
            {
                _renderBytesToWrite = new byte[bytesToRead];
            }

            var bytesRead = _circularBuffer.Read(_renderBytesToWrite, 0, bytesToRead);
            // Any shortfall is zero-filled, so the device gets silence rather than stale bytes.
            if (bytesRead < bytesToRead)
            {
                Array.Clear(_renderBytesToWrite, bytesRead, bytesToRead - bytesRead);
            }

            var buffer = _renderClient!.GetBuffer(framesToWrite);
            try
            {
                Marshal.Copy(_renderBytesToWrite, 0, buffer, bytesToRead);
            }
            finally
            {
                _renderClient.ReleaseBuffer(framesToWrite, AudioClientBufferFlags.None);
            }

            availableFrames -= framesToWrite;
        }
    }
}
