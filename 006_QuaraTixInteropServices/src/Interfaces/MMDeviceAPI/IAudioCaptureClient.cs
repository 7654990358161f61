/*
 * Capture contract where GetBuffer yields a frame pointer with its count and flags, and
 * ReleaseBuffer takes the frames read.
 */
using QuaraTix.Interop.Services.Models;

namespace QuaraTix.Interop.Services.Interfaces.MMDeviceAPI
{
    public interface IAudioCaptureClient
    {
        IntPtr GetBuffer(out uint numFramesToRead, out AudioClientBufferFlags bufferFlags);
        int GetNextPacketSize();
        void ReleaseBuffer(uint numFramesRead);
        void Uninit();
    }
}
