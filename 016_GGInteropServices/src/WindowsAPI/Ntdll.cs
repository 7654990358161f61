/*
 * Declares the ntdll RtlGetVersion import and the sequential Unicode struct it fills with OS
 * version numbers; the int result is an NTSTATUS, zero on success.
 */
using System.Runtime.InteropServices;

namespace GG.Interop.Services.WindowsAPI;

public static class Ntdll
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct RtlOsVersionInfo
    {
        /// <summary>
        /// Must hold the struct's marshalled size, 276 bytes (five uints plus 128 UTF-16 chars),
        /// before the call.
        /// </summary>
        public uint DwOSVersionInfoSize;
        public uint DwMajorVersion;
        public uint DwMinorVersion;
        public uint DwBuildNumber;
        public uint DwPlatformId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string SzCSDVersion;
    }

    /// <summary>
    /// Retrieves version information about the currently running operating system.
    /// </summary>
    [DllImport("ntdll.dll")]
    internal static extern int RtlGetVersion(ref RtlOsVersionInfo lpVersionInformation);
}
