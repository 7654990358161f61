/*
 * Exposes WinVerifyTrust behind an interface and names the HRESULT values it is expected to
 * report.
 */
using System;
using System.Runtime.InteropServices;
using GG.Interop.Services.WinTrust;

namespace GG.Interop.Services.WinVerify;

public enum WinVerifyTrustResult : uint
{
    Success = 0,
    ProviderUnknown = 0x800b0001,
    ActionUnknown = 0x800b0002,
    SubjectFormUnknown = 0x800b0003,
    SubjectNotTrusted = 0x800b0004,
    FileNotSigned = 0x800B0100,
    SubjectExplicitlyDistrusted = 0x800b0111,
    SignatureOrFileCorrupt = 0x80096010,
    SubjectCertExpired = 0x800B0101,
    SubjectCertificateRevoked = 0x800B010C,
    UntrustedRoot = 0x800B0109
}

public interface IWinVerifyService
{
    /// <summary>
    /// The Guid is marshalled as a pointer to the action id. A result outside the listed names
    /// still arrives as its raw uint value.
    /// </summary>
    WinVerifyTrustResult WinVerifyTrust(
        [In] IntPtr hwnd,
        [In, MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID,
        [In] WinTrustData pWVTData);
}
