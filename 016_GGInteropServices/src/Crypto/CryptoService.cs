/*
 * Puts the Crypt32 and local-memory calls used to inspect signed content behind an interface, so
 * callers can substitute a fake; CryptoService passes each call unchanged to the Crypt32 method of
 * the same name. In the Windows API, CryptQueryObject opens a file or blob and returns a message
 * handle, a certificate store and a context through its ref arguments. CryptMsgGetParam then reads
 * parts of that message, and CertFindCertificateInStore and CertGetNameString locate a certificate
 * and read its name. Each handle obtained this way has a matching release here: CryptMsgClose,
 * CertCloseStore, CertFreeCertificateContext, and LocalFree for memory from LocalAlloc.
 */
using GG.Interop.Services.WindowsAPI;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace GG.Interop.Services.Crypto;

public interface ICryptoService
{
    /// <summary>
    /// pvObject is marshalled as a UTF-16 string. Each of the three plain IntPtr outputs can be
    /// IntPtr.Zero when its value is not needed, while the ref handles are set by the native call.
    /// </summary>
    bool CryptQueryObject(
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
    /// The three overloads differ only in how the output is passed: a raw pointer, a managed byte
    /// array, or a single uint written in place. The byte-array form takes its length as int, not
    /// uint.
    /// </summary>
    bool CryptMsgGetParam(IntPtr hCryptMsg, uint dwParamType, int dwIndex, IntPtr pvData, ref uint pcbData);
    bool CryptMsgGetParam(IntPtr hCryptMsg, uint dwParamType, int dwIndex, [In, Out] byte[] pvData, ref int pcbData);
    bool CryptMsgGetParam(IntPtr hCryptMsg, uint dwParamType, int dwIndex, ref uint pvData, ref uint pcbData);

    IntPtr CertFindCertificateInStore(
        IntPtr hCertStore,
        uint dwCertEncodingType,
        uint dwFindFlags,
        uint dwFindType,
        IntPtr pszFindPara,
        IntPtr pPrevCertCntxt);

    uint CertGetNameString(
        IntPtr certContext,
        uint lType,
        uint lFlags,
        IntPtr pTypeParameter,
        StringBuilder str,
        uint cch);

    /// <summary>
    /// uBytes is a native-sized unsigned count, so its width follows the platform's pointer size;
    /// memory returned here is released with LocalFree.
    /// </summary>
    IntPtr LocalAlloc(uint uFlags, nuint uBytes);
    IntPtr LocalFree(IntPtr hMem);

    bool CryptMsgClose(IntPtr hCryptMsg);

    bool CertCloseStore(IntPtr storeProvider, int flags);
    bool CertFreeCertificateContext(IntPtr pCertContext);
}

/// <summary>
/// Excluded from coverage because every member only hands its arguments to Crypt32 and returns the
/// result. Ref handles are therefore updated by the native call itself.
/// </summary>
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
public class CryptoService : ICryptoService
{
    public bool CryptQueryObject(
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
        ref IntPtr ppvContext)
    {
        return Crypt32.CryptQueryObject(
            dwObjectType,
            pvObject,
            dwExpectedContentTypeFlags,
            dwExpectedFormatTypeFlags,
            dwFlags,
            pdwMsgAndCertEncodingType,
            pdwContentType,
            pdwFormatType,
            ref phCertStore,
            ref phMsg,
            ref ppvContext);
    }

    public bool CryptMsgGetParam(IntPtr hCryptMsg, uint dwParamType, int dwIndex, IntPtr pvData, ref uint pcbData)
    {
        return Crypt32.CryptMsgGetParam(hCryptMsg, dwParamType, dwIndex, pvData, ref pcbData);
    }

    public bool CryptMsgGetParam(IntPtr hCryptMsg, uint dwParamType, int dwIndex, [In, Out] byte[] pvData, ref int pcbData)
    {
        return Crypt32.CryptMsgGetParam(hCryptMsg, dwParamType, dwIndex, pvData, ref pcbData);
    }

    public bool CryptMsgGetParam(IntPtr hCryptMsg, uint dwParamType, int dwIndex, ref uint pvData, ref uint pcbData)
    {
        return Crypt32.CryptMsgGetParam(hCryptMsg, dwParamType, dwIndex, ref pvData, ref pcbData);
    }

    public IntPtr CertFindCertificateInStore(
        IntPtr hCertStore,
        uint dwCertEncodingType,
        uint dwFindFlags,
        uint dwFindType,
        IntPtr pszFindPara,
        IntPtr pPrevCertCntxt)
    {
        return Crypt32.CertFindCertificateInStore(hCertStore, dwCertEncodingType, dwFindFlags, dwFindType, pszFindPara, pPrevCertCntxt);
    }

    public uint CertGetNameString(
        IntPtr certContext,
        uint lType,
        uint lFlags,
        IntPtr pTypeParameter,
        StringBuilder str,
        uint cch)
    {
        return Crypt32.CertGetNameString(certContext, lType, lFlags, pTypeParameter, str, cch);
    }

    public IntPtr LocalAlloc(uint uFlags, nuint uBytes)
    {
        return Crypt32.LocalAlloc(uFlags, uBytes);
    }

    public IntPtr LocalFree(IntPtr hMem)
    {
        return Crypt32.LocalFree(hMem);
    }

    public bool CryptMsgClose(IntPtr hCryptMsg)
    {
        return Crypt32.CryptMsgClose(hCryptMsg);
    }

    public bool CertCloseStore(IntPtr storeProvider, int flags)
    {
        return Crypt32.CertCloseStore(storeProvider, flags);
    }

    public bool CertFreeCertificateContext(IntPtr pCertContext)
    {
        return Crypt32.CertFreeCertificateContext(pCertContext);
    }
}
