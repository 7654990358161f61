/*
 * Declares the crypt32 and kernel32 entry points for opening a signed file's embedded signature,
 * reading message parameters, finding a certificate and reading its name. Each handle or block
 * obtained through them has a matching release here: CryptMsgClose, CertCloseStore,
 * CertFreeCertificateContext and LocalFree.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace GG.Interop.Services.WindowsAPI;

/// <summary>
/// The crypt32 calls that read a file's embedded signature, and the kernel32 allocation calls that
/// go with them.
/// </summary>
public static class Crypt32
{
    /// <summary>
    /// The file path goes as a wide string; the store, message and context handles come back
    /// through the ref arguments.
    /// </summary>
    [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    internal static extern bool CryptQueryObject(
        int dwObjectType,
        [MarshalAs(UnmanagedType.LPWStr)] string pvObject,
        int dwExpectedContentTypeFlags,
        int dwExpectedFormatTypeFlags,
        int dwFlags,
        IntPtr pdwMsgAndCertEncodingType,
        IntPtr pdwContentType,
        IntPtr pdwFormatType,
        ref IntPtr phCertStore,
        ref IntPtr phMsg,
        ref IntPtr ppvContext);

    /// <summary>
    /// Three overloads of one entry point take an unmanaged buffer, a managed byte array or a
    /// single uint. In each, pcbData gives the buffer size in bytes and returns the size used.
    /// </summary>
    [DllImport("crypt32.dll", SetLastError = true)]
    internal static extern bool CryptMsgGetParam(IntPtr hCryptMsg, uint dwParamType, int dwIndex, IntPtr pvData, ref uint pcbData);

    [DllImport("crypt32.dll", SetLastError = true)]
    internal static extern bool CryptMsgGetParam(IntPtr hCryptMsg, uint dwParamType, int dwIndex, [In, Out] byte[] pvData, ref int pcbData);

    [DllImport("crypt32.dll", SetLastError = true)]
    internal static extern bool CryptMsgGetParam(IntPtr hCryptMsg, uint dwParamType, int dwIndex, ref uint pvData, ref uint pcbData);

    /// <summary>
    /// pPrevCertCntxt lets a search continue after an earlier match; a found context is released
    /// with CertFreeCertificateContext.
    /// </summary>
    [DllImport("crypt32.dll", SetLastError = true)]
    internal static extern IntPtr CertFindCertificateInStore(IntPtr hCertStore, uint dwCertEncodingType, uint dwFindFlags, uint dwFindType, IntPtr pszFindPara, IntPtr pPrevCertCntxt);

    /// <summary>
    /// cch is the StringBuilder's capacity in characters.
    /// </summary>
    [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "CertGetNameStringW")]
    internal static extern uint CertGetNameString(IntPtr certContext, uint lType, uint lFlags, IntPtr pTypeParameter, StringBuilder str, uint cch);

    [DllImport("kernel32.dll", SetLastError = true)]
    internal static extern IntPtr LocalAlloc(uint uFlags, nuint uBytes);

    [DllImport("kernel32.dll", SetLastError = true)]
    internal static extern IntPtr LocalFree(IntPtr hMem);

    [DllImport("crypt32.dll", SetLastError = true)]
    internal static extern bool CryptMsgClose(IntPtr hCryptMsg);

    [DllImport("crypt32.dll", SetLastError = true)]
    internal static extern bool CertCloseStore(IntPtr hCertStore, int dwFlags);

    [DllImport("crypt32.dll", SetLastError = true)]
    internal static extern bool CertFreeCertificateContext(IntPtr pCertContext);
}
