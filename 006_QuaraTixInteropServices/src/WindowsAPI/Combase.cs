using System.Runtime.InteropServices;
using QuaraTix.Interop.Services.WindowsAPI.CustomMarshaller;

namespace QuaraTix.Interop.Services.WindowsAPI;

/// <summary>
/// combase.dll: Windows Runtime activation and strings.
/// </summary>
public static class Combase
{
    [DllImport("combase.dll", PreserveSig = false)]
    public static extern void RoGetActivationFactory(
        [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(HStringMarshaler))] string activatableClassId,
        ref Guid iid,
        [MarshalAs(UnmanagedType.IUnknown)] out object factory);

    [DllImport("combase.dll", PreserveSig = false)]
    internal static extern void WindowsCreateString([MarshalAs(UnmanagedType.LPWStr)] string sourceString, int length, out IntPtr hstring);

    [DllImport("combase.dll", PreserveSig = false)]
    internal static extern void WindowsDeleteString(IntPtr hstring);

    [DllImport("combase.dll")]
    internal static extern IntPtr WindowsGetStringRawBuffer(IntPtr hstring, out uint length);
}
