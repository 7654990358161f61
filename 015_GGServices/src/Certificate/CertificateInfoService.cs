/*
 * Reads the subject common name and country of the certificate that signed an executable with an
 * embedded signature, through Win32 crypto calls wrapped by the crypto service. It opens the
 * file's signed message and its certificate store, then reads the signer info from the message in
 * two passes (size first, then data). It finds the signer's certificate in the store by that info
 * and reads two name attributes from it. Each failure is logged and yields a CertInfo with empty
 * strings for whatever was not read, and the finally block releases each native handle and buffer
 * that was obtained.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using GG.Interop.Services.Crypto;
using SteelSeries.GG.Logging;

namespace GG.Services.Certificate
{
    /// <summary>
    /// Service for retrieving certificate information from signed executables.
    /// </summary>
    public class CertificateInfoService : ICertificateInfoService
    {
        #region Fields

        /// <summary>
        /// Native flag values passed unchanged to the Win32 crypto calls below; the two encoding
        /// flags are OR-ed together when searching the store.
        /// </summary>
        private const int CERT_QUERY_OBJECT_FILE = 1;
        private const int CERT_QUERY_FORMAT_FLAG_BINARY = 2;
        private const int CERT_QUERY_CONTENT_FLAG_PKCS7_SIGNED_EMBED = 1024;
        private const int CMSG_SIGNER_CERT_INFO_PARAM = 7;
        private const int X509_ASN_ENCODING = 1;
        private const int PKCS_7_ASN_ENCODING = 65536;
        private const int CERT_NAME_ATTR_TYPE = 3;
        private const int CERT_FIND_SUBJECT_CERT = 720896;
        private const int LPTR = 64;

        private readonly ICryptoService _cryptoService;
        private readonly ILogger _logger;

        /// <summary>
        /// Object identifiers of the common name and country attributes; they are copied to
        /// unmanaged ANSI strings on each call because the wrapper takes them as pointers.
        /// </summary>
        private static readonly string s_szOID_COMMON_NAME = "2.5.4.3";
        private static readonly string s_szOID_COUNTRY_NAME = "2.5.4.6";

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateInfoService"/> class.
        /// </summary>
        /// <param name="cryptoService">Service for cryptographic operations.</param>
        /// <param name="logger">Logger for diagnostic information.</param>
        public CertificateInfoService(
            ICryptoService cryptoService,
            ILogger logger)
        {
            _cryptoService = cryptoService ?? throw new ArgumentNullException(nameof(cryptoService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        #endregion

        #region Public API

        /// <inheritdoc />
        public CertInfo GetCertificateInfo(string exePath)
        {
            // Handles start at zero so the finally block can tell which ones were obtained and
            // free only those.
            IntPtr certificateStore = IntPtr.Zero;
            IntPtr messageHandle = IntPtr.Zero;
            IntPtr contextObject = IntPtr.Zero;
            IntPtr infoBuffer = IntPtr.Zero;
            IntPtr certContext = IntPtr.Zero;

            // Allocated before the try, so the finally block frees them after early returns and
            // caught exceptions alike.
            var szOID_COMMON_NAME = Marshal.StringToHGlobalAnsi(s_szOID_COMMON_NAME);
            var szOID_COUNTRY_NAME = Marshal.StringToHGlobalAnsi(s_szOID_COUNTRY_NAME);
            var cbData = uint.MinValue;

            // Returned as is on the failure paths, so callers get empty strings rather than null;
            // its fields are filled only at the end.
            var returnValue = new CertInfo(string.Empty, string.Empty);
            try
            {
                // Opens the file as a binary PKCS#7 message with an embedded signature, filling in
                // the store of certificates it carries and the message handle.
                if (!_cryptoService.CryptQueryObject(
                        CERT_QUERY_OBJECT_FILE,
                        exePath,
                        CERT_QUERY_CONTENT_FLAG_PKCS7_SIGNED_EMBED,
                        CERT_QUERY_FORMAT_FLAG_BINARY,
                        0,
                        IntPtr.Zero,
                        IntPtr.Zero,
                        IntPtr.Zero,
                        ref certificateStore,
                        ref messageHandle,
                        ref contextObject))
                {
                    _logger.Error($"CertificateInfoService: Unable to get certificate name: CryptQueryObject failure: {Marshal.GetLastWin32Error()}");
                    return returnValue;
                }

                // First pass with a null buffer only sets cbData to the size the signer info
                // needs.
                if (!_cryptoService.CryptMsgGetParam(
                        messageHandle,
                        CMSG_SIGNER_CERT_INFO_PARAM,
                        0,
                        IntPtr.Zero,
                        ref cbData))
                {
                    _logger.Error($"CertificateInfoService: Unable to get certificate name: initial CryptMsgGetParam failure: {Marshal.GetLastWin32Error()}");
                    return returnValue;
                }

                // LPTR asks for fixed, zero-initialized memory of that size; the finally block
                // releases it with LocalFree.
                infoBuffer = _cryptoService.LocalAlloc(LPTR, new UIntPtr(cbData));

                // Second pass copies the signer info into the buffer; cbData is passed by ref
                // again and may be updated.
                if (!_cryptoService.CryptMsgGetParam(
                        messageHandle,
                        CMSG_SIGNER_CERT_INFO_PARAM,
                        0,
                        infoBuffer,
                        ref cbData))
                {
                    _logger.Error($"CertificateInfoService: Unable to get certificate name: actual CryptMsgGetParam failure: {Marshal.GetLastWin32Error()}");
                    return returnValue;
                }

                // Looks up the certificate whose issuer and serial number match the signer info
                // just read; a zero handle means none matched.
                certContext = _cryptoService.CertFindCertificateInStore(
                    certificateStore,
                    X509_ASN_ENCODING | PKCS_7_ASN_ENCODING,
                    0,
                    CERT_FIND_SUBJECT_CERT,
                    infoBuffer,
                    IntPtr.Zero);

                if (certContext == IntPtr.Zero)
                {
                    _logger.Error($"CertificateInfoService: Unable to get certificate name: CertFindCertificateInStore failure: {Marshal.GetLastWin32Error()}");
                    return returnValue;
                }

                // Capacity and bufferSize are kept equal, so the size passed to the native call
                // matches the builder it fills.
                var certBuffer = new StringBuilder(255);
                uint bufferSize = 255;
                // A return of 1 is treated as no name, since the count includes the terminating
                // null and 1 leaves no text.
                if (_cryptoService.CertGetNameString(
                        certContext,
                        CERT_NAME_ATTR_TYPE,
                        0,
                        szOID_COMMON_NAME,
                        certBuffer,
                        bufferSize) == 1)
                {
                    _logger.Error($"CertificateInfoService: \"Unable to get certificate name: CertGetNameString failure: {Marshal.GetLastWin32Error()}");
                    return returnValue;
                }

                var name = certBuffer.ToString();
                // A fresh builder keeps the common name from carrying over into the country
                // result.
                certBuffer = new StringBuilder(255);
                if (_cryptoService.CertGetNameString(
                        certContext,
                        CERT_NAME_ATTR_TYPE,
                        0,
                        szOID_COUNTRY_NAME,
                        certBuffer,
                        bufferSize) == 1)
                {
                    // Unlike the name, a missing country does not abort: the name is still
                    // returned with an empty country code, which the verification service then
                    // rejects.
                    _logger.Error($"CertificateInfoService: Unable to get certificate country name: CertGetNameString failure: {Marshal.GetLastWin32Error()}");
                }

                var countryCode = certBuffer.ToString();
                returnValue.Name = name;
                returnValue.CountryCode = countryCode;
                return returnValue;
            }
            catch (Exception ex)
            {
                // Exceptions from the interop calls are logged and turned into the same empty
                // result.
                _logger.Error($"CertificateInfoService: Failed to get certificate information for {exePath}: {ex.Message}");
                return returnValue;
            }
            finally
            {
                // Release order is signer buffer, certificate context, store, message, then the
                // two OID strings; each native handle is freed only if it was obtained.
                if (infoBuffer != IntPtr.Zero)
                {
                     _cryptoService.LocalFree(infoBuffer);
                }
                if (certContext != IntPtr.Zero)
                {
                    _cryptoService.CertFreeCertificateContext(certContext);
                }
                if (certificateStore != IntPtr.Zero)
                {
                    _cryptoService.CertCloseStore(certificateStore, 0);
                }
                if (messageHandle != IntPtr.Zero)
                {
                    _cryptoService.CryptMsgClose(messageHandle);
                }

                Marshal.FreeHGlobal(szOID_COMMON_NAME);
                Marshal.FreeHGlobal(szOID_COUNTRY_NAME);
            }
        }

        #endregion
    }
}
