using Microsoft.Win32;
using System;
using System.Runtime.Versioning;

namespace GG.Interop.Services.Registry;

/// <summary>
/// Reads values from HKEY_LOCAL_MACHINE only.
/// </summary>
public class WindowsRegistryService : IWindowsRegistryService
{
    /// <summary>
    /// Only supported on Windows. Returns <see cref="string.Empty"/> on non-Windows platforms.
    /// Use this to read Windows registry values on Windows platforms.
    /// </summary>
    /// <param name="keyPath">The path to the registry key</param>
    /// <param name="valueName">The name of the value to retrieve</param>
    /// <returns>The string value, or <see cref="string.Empty"/> if not found or not on Windows</returns>
    public string GetRegistryStringValue(string keyPath, string valueName)
    {
        if (!OperatingSystem.IsWindows())
            return string.Empty;

        // A missing key or value yields an empty string rather than null. A non-string value is
        // returned through ToString.
        var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyPath);
        return key?.GetValue(valueName)?.ToString() ?? string.Empty;
    }
}
