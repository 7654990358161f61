using System.Runtime.InteropServices;

namespace QuaraTix.Interop.Services.Interfaces.MMDeviceAPI.WindowsInterfaces
{
    /// <summary>
    /// IAudioRenderClient as the system declares it.
    /// </summary>
    [ComImport, Guid("F294ACFC-3146-4483-A7BF-ADDCA7C260E2"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAudioRenderClientCom
    {
        [PreserveSig]
        int GetBuffer(uint numFramesRequested, out IntPtr dataBuffer);

        [PreserveSig]
        int ReleaseBuffer(uint numFramesWritten, uint bufferFlags);
    }
}
