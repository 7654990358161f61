// Stand-in for WASAPI (the system's endpoint enumerator, endpoint devices and their audio clients),
// which this machine lacks. Every endpoint of the audio device stand-in opens as a shared-mode stream
// in 48 kHz float: a render stream plays what is written at the format's rate and discards it, a
// capture stream (loopback included) yields silence at that rate. No event handle is signalled; the
// callers' loops wake on their timeouts.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.InteropServices;
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Interop.Services.Interfaces.MMDeviceAPI;
using QuaraTix.Interop.Services.MMDeviceAPI;
using QuaraTix.Interop.Services.Models;
using QuaraTix.Interop.Services.WindowsAPI;
using QuaraTix.Models.AudioSettings;

namespace WindowsAudio.StandIns;

public class MMDeviceEnumeratorStandIn(IAudioDevicesInteropService audioDevices) : IMMDeviceEnumerator
{
    private readonly ConcurrentDictionary<string, MMDeviceStandIn> _devices = new();

    public IMMDevice GetDevice(string id)
    {
        var device = audioDevices.GetAudioDevice(id)
            ?? throw new ArgumentException($"No audio endpoint has the id {id}", nameof(id));
        return _devices.GetOrAdd(device.ID, _ => new MMDeviceStandIn(device.ID, device.DataFlow, device.Channels));
    }
}

/// <summary>
/// One endpoint; it counts the streams open on it and the frames played to it.
/// </summary>
public class MMDeviceStandIn(string id, DeviceDataFlow dataFlow, int channels) : IMMDevice
{
    private long _framesRendered;
    private int _openStreams;

    public string ID => id;

    public DeviceDataFlow DataFlow => dataFlow;

    public IAudioClient AudioClient => new AudioClientStandIn(this, channels);

    public long FramesRendered => Interlocked.Read(ref _framesRendered);

    public int OpenStreams => Volatile.Read(ref _openStreams);

    internal void Rendered(int frames) => Interlocked.Add(ref _framesRendered, frames);

    internal void StreamOpened() => Interlocked.Increment(ref _openStreams);

    internal void StreamClosed() => Interlocked.Decrement(ref _openStreams);
}

internal sealed class AudioClientStandIn : IAudioClient, IAudioRenderClient, IAudioCaptureClient
{
    private const long ReftimesPerSecond = 10_000_000;
    private const long Period = 100_000;
    private const uint SampleRate = 48_000;

    private readonly MMDeviceStandIn _device;
    private readonly Stopwatch _clock = new();
    private WaveFormat? _format;
    private IntPtr _buffer;
    private int _bufferFrames;
    private long _framesWritten;
    private long _framesRead;

    public AudioClientStandIn(MMDeviceStandIn device, int channels)
    {
        _device = device;
        var blockAlign = (ushort)(4 * channels);
        MixFormat = new WaveFormat
        {
            FormatEx = new WaveFormatEx
            {
                WFormatTag = 3, // IEEE float
                NChannels = (ushort)channels,
                NSamplesPerSec = SampleRate,
                NAvgBytesPerSec = SampleRate * blockAlign,
                NBlockAlign = blockAlign,
                WBitsPerSample = 32,
            },
        };
    }

    public WaveFormat MixFormat { get; }

    public int BufferSize => _bufferFrames;

    public long StreamLatency => Period;

    public int CurrentPadding => (int)Math.Max(0, _framesWritten - ElapsedFrames);

    public IAudioRenderClient AudioRenderClient => this;

    public IAudioCaptureClient AudioCaptureClient => this;

    private long ElapsedFrames => (long)(_clock.Elapsed.TotalSeconds * _format!.FormatEx.NSamplesPerSec);

    public void Initialize(AudioClientShareMode shareMode, AudioClientStreamFlags streamFlags, long bufferDuration, long periodicity, WaveFormat waveFormat)
    {
        if (_format is not null) throw new InvalidOperationException("The audio client is already initialized");

        _format = waveFormat ?? throw new ArgumentNullException(nameof(waveFormat));
        _bufferFrames = (int)(Math.Max(bufferDuration, Period) * waveFormat.FormatEx.NSamplesPerSec / ReftimesPerSecond);
        var bytes = _bufferFrames * waveFormat.FormatEx.NBlockAlign;
        _buffer = Marshal.AllocHGlobal(bytes);
        Marshal.Copy(new byte[bytes], 0, _buffer, bytes);
        _device.StreamOpened();
    }

    public void SetClientProperties(AudioStreamCategory category, bool offload, AudioClientStreamOptions options)
    {
        if (_format is not null) throw new InvalidOperationException("The audio client is already initialized");
    }

    public void SetEventHandle(IntPtr eventWaitHandle)
    {
    }

    public void Start() => _clock.Start();

    public void Stop() => _clock.Stop();

    public void Reset()
    {
        _clock.Reset();
        _framesWritten = 0;
        _framesRead = 0;
    }

    public void Uninit()
    {
        if (_buffer == IntPtr.Zero) return;

        Marshal.FreeHGlobal(_buffer);
        _buffer = IntPtr.Zero;
        _format = null;
        _device.StreamClosed();
    }

    IntPtr IAudioRenderClient.GetBuffer(int numFramesRequested)
    {
        if (numFramesRequested > _bufferFrames - CurrentPadding) throw new InvalidOperationException("More frames than the buffer has free");
        return _buffer;
    }

    /// <summary>
    /// The frames play after those still queued, or at once when the queue ran dry.
    /// </summary>
    void IAudioRenderClient.ReleaseBuffer(int numFramesWritten, AudioClientBufferFlags bufferFlags)
    {
        _framesWritten = Math.Max(_framesWritten, ElapsedFrames) + numFramesWritten;
        _device.Rendered(numFramesWritten);
    }

    /// <summary>
    /// One period at most; frames older than the buffer are lost, as when a reader falls behind.
    /// </summary>
    public int GetNextPacketSize()
    {
        var elapsed = ElapsedFrames;
        if (elapsed - _framesRead > _bufferFrames) _framesRead = elapsed - _bufferFrames;
        return (int)Math.Min(elapsed - _framesRead, Period * _format!.FormatEx.NSamplesPerSec / ReftimesPerSecond);
    }

    IntPtr IAudioCaptureClient.GetBuffer(out uint numFramesToRead, out AudioClientBufferFlags bufferFlags)
    {
        numFramesToRead = (uint)GetNextPacketSize();
        bufferFlags = AudioClientBufferFlags.None;
        return _buffer;
    }

    void IAudioCaptureClient.ReleaseBuffer(uint numFramesRead) => _framesRead += numFramesRead;

    // The render and capture clients are this object; the audio client's Uninit releases it.
    void IAudioRenderClient.Uninit()
    {
    }

    void IAudioCaptureClient.Uninit()
    {
    }
}
