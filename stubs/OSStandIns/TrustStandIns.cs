// Stand-ins for the Windows signature calls on other systems, which have no Authenticode trust
// provider and no certificate store for it. WinVerifyStandIn (IWinVerifyService) reports every file
// as not signed, and CryptoStandIn (ICryptoService) finds no embedded signature in any file, so no
// file passes GG's signature checks here. The memory calls work.
using System.Runtime.InteropServices;
using System.Text;
using GG.Interop.Services.Crypto;
using GG.Interop.Services.WinTrust;
using GG.Interop.Services.WinVerify;

namespace OSStandIns;

public class WinVerifyStandIn : IWinVerifyService
{
    public WinVerifyTrustResult WinVerifyTrust(nint hwnd, Guid pgActionID, WinTrustData pWVTData) => WinVerifyTrustResult.FileNotSigned;
}

public class CryptoStandIn : ICryptoService
{
    public bool CryptQueryObject(int dwObjectType, string pvObject, int dwExpectedContentTypeFlags, int dwExpectedFormatTypeFlags, int dwFlags, nint pdwMsgAndCertEncodingType, nint pdwContentType, nint pdwFormatType, ref nint phCertStore, ref nint phMsg, ref nint ppvContext) => false;

    public bool CryptMsgGetParam(nint hCryptMsg, uint dwParamType, int dwIndex, nint pvData, ref uint pcbData) => false;

    public bool CryptMsgGetParam(nint hCryptMsg, uint dwParamType, int dwIndex, byte[] pvData, ref int pcbData) => false;

    public bool CryptMsgGetParam(nint hCryptMsg, uint dwParamType, int dwIndex, ref uint pvData, ref uint pcbData) => false;

    public nint CertFindCertificateInStore(nint hCertStore, uint dwCertEncodingType, uint dwFindFlags, uint dwFindType, nint pszFindPara, nint pPrevCertCntxt) => 0;

    public uint CertGetNameString(nint certContext, uint lType, uint lFlags, nint pTypeParameter, StringBuilder str, uint cch) => 0;

    public nint LocalAlloc(uint uFlags, nuint uBytes) => Marshal.AllocHGlobal((nint)uBytes);

    public nint LocalFree(nint hMem)
    {
        Marshal.FreeHGlobal(hMem);
        return 0;
    }

    public bool CryptMsgClose(nint hCryptMsg) => hCryptMsg == 0;

    public bool CertCloseStore(nint storeProvider, int flags) => storeProvider == 0;

    public bool CertFreeCertificateContext(nint pCertContext) => pCertContext == 0;
}
