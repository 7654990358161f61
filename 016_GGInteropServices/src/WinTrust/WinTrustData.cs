/*
 * Builds the two WinTrust structures in managed memory for a file signature check.
 * WinTrustFileInfo copies the path into unmanaged memory, and WinTrustData copies that whole
 * file-info object into a block of its own. Field order is the native layout and must not change;
 * the readonly fields look unused but are read by the native side.
 */
using System;
using System.Runtime.InteropServices;

namespace GG.Interop.Services.WinTrust;

/// <summary>
/// WINTRUST_FILE_INFO for one file path. Dispose frees the copied path.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public sealed class WinTrustFileInfo : IDisposable
{
    /// <summary>
    /// The native side reads this size as the structure's first member.
    /// </summary>
    private readonly uint _structSize = (uint)Marshal.SizeOf<WinTrustFileInfo>();
    private IntPtr _filePath;
    private readonly IntPtr _file = IntPtr.Zero;
    private readonly IntPtr _knownSubject = IntPtr.Zero;

    public WinTrustFileInfo(string filePath)
    {
        _filePath = Marshal.StringToCoTaskMemUni(filePath);
    }

    public void Dispose()
    {
        if (_filePath != IntPtr.Zero)
        {
            Marshal.FreeCoTaskMem(_filePath);
            _filePath = IntPtr.Zero;
        }
    }
}

/// <summary>
/// WINTRUST_DATA asking to verify one file, with no UI and a revocation check of the chain below
/// the root. Dispose frees the copied file information.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public sealed class WinTrustData : IDisposable
{
    private readonly uint _structSize = (uint)Marshal.SizeOf<WinTrustData>();
    private readonly IntPtr _policyCallbackData = IntPtr.Zero;
    private readonly IntPtr _sipClientData = IntPtr.Zero;
    private readonly WinTrustDataUIChoice _uiChoice = WinTrustDataUIChoice.None;
    private readonly WinTrustDataRevocationChecks _revocationChecks = WinTrustDataRevocationChecks.None;
    private readonly WinTrustDataChoice _unionChoice = WinTrustDataChoice.File;
    private IntPtr _fileInfo;
    private readonly WinTrustDataStateAction _stateAction = WinTrustDataStateAction.Ignore;
    private readonly IntPtr _stateData = IntPtr.Zero;
    private readonly IntPtr _urlReference = IntPtr.Zero;
    private readonly WinTrustDataProvs _provFlags = WinTrustDataProvs.RevocationCheckChainExcludeRoot;
    private readonly WinTrustDataUIContext _uiContext = WinTrustDataUIContext.Execute;
    private readonly IntPtr _signatureSettings = IntPtr.Zero;

    public WinTrustData(WinTrustFileInfo fileInfo)
    {
        // The copy holds the same path pointer, so the WinTrustFileInfo must stay undisposed while
        // this structure is in use.
        _fileInfo = Marshal.AllocCoTaskMem(Marshal.SizeOf<WinTrustFileInfo>());
        Marshal.StructureToPtr(fileInfo, _fileInfo, false);
    }

    public void Dispose()
    {
        if (_fileInfo != IntPtr.Zero)
        {
            // Frees only this copy; the path it points to is freed by the WinTrustFileInfo.
            Marshal.FreeCoTaskMem(_fileInfo);
            _fileInfo = IntPtr.Zero;
        }
    }
}
