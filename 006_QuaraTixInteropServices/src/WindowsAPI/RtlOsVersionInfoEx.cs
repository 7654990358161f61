using System.Runtime.InteropServices;

namespace QuaraTix.Interop.Services.WindowsAPI;

/// <summary>
/// RTL_OSVERSIONINFOEXW.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public struct RtlOsVersionInfoEx
{
    public uint DwOSVersionInfoSize;
    public uint DwMajorVersion;
    public uint DwMinorVersion;
    public uint DwBuildNumber;
    public uint DwPlatformId;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
    public string SzCSDVersion;
    public ushort WServicePackMajor;
    public ushort WServicePackMinor;
    public ushort WSuiteMask;
    public byte BProductType;
    public byte BReserved;
}
