/*
 * Imports WinVerifyTrust from wintrust.dll, passing the action GUID by pointer and returning its
 * result as a WinVerifyTrustResult value.
 */
using System;
using System.Runtime.InteropServices;

namespace GG.Interop.Services.WindowsAPI;

public static class WinTrust
{
    [DllImport("wintrust.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
    internal static extern GG.Interop.Services.WinVerify.WinVerifyTrustResult WinVerifyTrust(
        [In] IntPtr hwnd,
        [In, MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID,
        [In] GG.Interop.Services.WinTrust.WinTrustData pWVTData);
}
