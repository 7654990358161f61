/*
 * Render contract where GetBuffer returns a pointer for the requested frames, and ReleaseBuffer
 * reports frames written with flags.
 */
using QuaraTix.Interop.Services.Models;

namespace QuaraTix.Interop.Services.Interfaces.MMDeviceAPI
{
    public interface IAudioRenderClient
    {
        IntPtr GetBuffer(int numFramesRequested);
        void ReleaseBuffer(int numFramesWritten, AudioClientBufferFlags bufferFlags);
        void Uninit();
    }
}
