/*
 * Checks a file's embedded signature by building WinTrust file and trust-data structures and
 * passing them to WinVerifyTrust through the wrapper service, returning its result unchanged.
 */
using System;
using GG.Interop.Services.WinTrust;
using GG.Interop.Services.WinVerify;

namespace GG.Services.Certificate
{
    /// <summary>
    /// Service for verifying detached signatures for file.
    /// </summary>
    public class VerifySignatureService : IVerifySignatureService
    {
        #region Fields

        /// <summary>
        /// Passed as the window handle argument of WinVerifyTrust.
        /// </summary>
        private static readonly IntPtr s_invalidHandleValue = new IntPtr(-1);
        /// <summary>
        /// Action identifier, parsed into a Guid on each call.
        /// </summary>
        private static readonly string s_winTrustActionGenericVerifyV2 = "{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}";

        private readonly IWinVerifyService _winVerifyService;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="VerifySignatureService"/> class.
        /// </summary>
        /// <param name="winVerifyService">Service for Win32 native API foundation.</param>
        public VerifySignatureService(IWinVerifyService winVerifyService)
        {
            _winVerifyService = winVerifyService ?? throw new ArgumentNullException(nameof(winVerifyService));
        }

        #endregion

        #region Public InteropServices API

        /// <inheritdoc />
        public WinVerifyTrustResult VerifyEmbeddedSignature(string fileName)
        {
            // Both structures are disposed when the method returns, after WinVerifyTrust is done
            // with them; trustData wraps trustFileInfo and is disposed first.
            using var trustFileInfo = new WinTrustFileInfo(fileName);
            using var trustData = new WinTrustData(trustFileInfo);
            var actionId = new Guid(s_winTrustActionGenericVerifyV2);
            return _winVerifyService.WinVerifyTrust(s_invalidHandleValue, actionId, trustData);
        }

        #endregion
    }
}
