using QuaraTix.Interop.Services.Models;
using QuaraTix.Interop.Services.MMDeviceAPI;

namespace QuaraTix.Interop.Services.Interfaces.MMDeviceAPI
{
    public interface IAudioClient
    {
        /// <summary>
        /// Shared-mode format of the engine; reading it before Initialize gives the format to pass
        /// in.
        /// </summary>
        WaveFormat MixFormat { get; }

        /// <summary>
        /// Durations are in 100-nanosecond units, so 10 ms is 100000.
        /// </summary>
        void Initialize(AudioClientShareMode shareMode, AudioClientStreamFlags streamFlags, long bufferDuration, long periodicity, WaveFormat waveFormat);

        /// <summary>
        /// WASAPI buffer size (in frames)
        /// </summary>
        int BufferSize { get; }
        
        /// <summary>
        /// Maximum possible latency (can be more than the device period)
        /// </summary>
        long StreamLatency { get; }
        
        /// <summary>
        /// Number of frames padding at end of buffer. These frames are yet to be played.
        /// </summary>
        int CurrentPadding { get; }
        
        /// <summary>
        /// Available only after Initialize on a render stream.
        /// </summary>
        IAudioRenderClient AudioRenderClient { get; }
        
        /// <summary>
        /// Available only after Initialize on a capture stream.
        /// </summary>
        IAudioCaptureClient AudioCaptureClient { get; }
        
        void Start();
        
        void Stop();
        
        /// <summary>
        /// Needs a stream initialized for event-driven callbacks; the handle is signalled when a
        /// buffer is ready.
        /// </summary>
        void SetEventHandle(IntPtr eventWaitHandle);
        
        /// <summary>
        /// Call only while stopped; it clears pending frames.
        /// </summary>
        void Reset();
        
        void Uninit();

        /// <summary>
        /// Sets additional properties for a not yet initialized Wasapi AudioStreamClient
        /// </summary>
        /// <param name="category">Current Audio Stream Category</param>
        /// <param name="offload">Whether Low Power Audio Offloading is Requested</param>
        /// <param name="options">Various Stream Options</param>
        void SetClientProperties(AudioStreamCategory category, bool offload, AudioClientStreamOptions options);
    }
}
