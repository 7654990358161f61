using System.Runtime.InteropServices;
using QuaraTix.Interop.Services.Models;

namespace QuaraTix.Interop.Services.Interfaces.MMDeviceAPI.WindowsInterfaces
{
    /// <summary>
    /// IAudioCaptureClient as the system declares it.
    /// </summary>
    [ComImport, Guid("C8ADBD64-E71E-48a0-A4DE-185C395CD317"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAudioCaptureClientCom
    {
        [PreserveSig]
        int GetBuffer(out IntPtr dataBuffer, out uint numFramesToRead, out AudioClientBufferFlags bufferFlags, out ulong devicePosition, out ulong qpcPosition);

        [PreserveSig]
        int ReleaseBuffer(uint numFramesRead);

        [PreserveSig]
        int GetNextPacketSize(out uint numFramesInNextPacket);
    }
}
