using System;
using System.Runtime.InteropServices;

namespace GG.Interop.Services.WindowsAPI;

public static class Comctl32
{
    /// <summary>
    /// Returns an HRESULT; 0 means phico holds the icon.
    /// </summary>
    [DllImport("comctl32.dll", SetLastError = true)]
    internal static extern int LoadIconMetric(IntPtr hinst, IntPtr pszName, int lims, out IntPtr phico);
}
