/*
 * Decides whether an installer may run and, if it may, starts the given process, returning a
 * VerificationStatus for each outcome. While it holds the installer file open for reading with
 * only read sharing, it checks for a symlink, then for a trusted embedded signature, then for a
 * signer name and country matching a first-party certificate. The first failing check decides the
 * result. The process is started only when all checks pass, still inside the open-file scope, and
 * start errors map to their own statuses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using GG.Interop.Services.Symlink;
using GG.Interop.Services.WinVerify;
using GG.Models.Certificate;
using GG.Services.Utilities;
using SteelSeries.GG.Logging;

namespace GG.Services.Certificate
{
    /// <summary>
    /// Service for verifying certificates of installers.
    /// </summary>
    public class CertificateVerificationService : ICertificateVerificationService
    {
        #region Fields

        /// <summary>
        /// First-party signers; a certificate passes only when both its name and country equal one
        /// of these exactly, with ordinal, case-sensitive comparison.
        /// </summary>
        private static readonly CertInfo s_steelseriesCert = new("SteelSeries ApS", "DK");
        private static readonly CertInfo s_alleRenCert = new("AlleRen A/S", "DK");
        private static readonly List<CertInfo> s_firstPartyCerts = new()
        {
            s_steelseriesCert, s_alleRenCert,
        };

        private readonly IFileSystem _fileSystem;
        private readonly ICertificateInfoService _certificateInfoService;
        private readonly IVerifySignatureService _verifySignatureService;
        private readonly ISymlinkCheckService _symlinkCheckService;
        private readonly ILogger _logger;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateVerificationService"/> class.
        /// </summary>
        /// <param name="fileSystem">File system abstraction.</param>
        /// <param name="certificateInfoService">Service for retrieving certificate information.</param>
        /// <param name="verifySignatureService">Service for OSS signature verification.</param>
        /// <param name="symlinkCheckService">Service for checking for symlinks.</param>
        /// <param name="logger">Status logger.</param>
        public CertificateVerificationService(
            IFileSystem fileSystem,
            ICertificateInfoService certificateInfoService,
            IVerifySignatureService verifySignatureService,
            ISymlinkCheckService symlinkCheckService,
            ILogger logger)
        {
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _certificateInfoService = certificateInfoService ?? throw new ArgumentNullException(nameof(certificateInfoService));
            _verifySignatureService = verifySignatureService ?? throw new ArgumentNullException(nameof(verifySignatureService));
            _symlinkCheckService = symlinkCheckService ?? throw new ArgumentNullException(nameof(symlinkCheckService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        #endregion

        #region Public API

        /// <inheritdoc />
        public VerificationStatus VerifyExistenceAndCertificateAndExecuteProcess(string installerPath, AllowedThirdPartyCertificate thirdPartyCertType, IProcess process)
        {
            try
            {
                // The stream stays open until the method returns, and FileShare.Read stops other
                // handles from writing to the file during the checks and the process start. A
                // missing file throws FileNotFoundException here, which maps to
                // STATUS_NOT_PRESENT.
                using (_fileSystem.File.Open(installerPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    try
                    {
                        // Any non-OK symlink result is passed through to the caller unchanged; an
                        // exception from the check counts as a validation failure.
                        var symlinkVerificationResult = _symlinkCheckService.CheckForSymlink(installerPath);
                        if (symlinkVerificationResult != VerificationStatus.STATUS_OK)
                        {
                            return symlinkVerificationResult;
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Error($"CertificateVerificationService: Could not check path: {installerPath}: {ex.Message}");
                        return VerificationStatus.STATUS_CERTIFICATE_VALIDATION_FAILED;
                    }

                    // Exceptions from the signature check are not caught here and fall to the
                    // outer handlers.
                    var trustResult = _verifySignatureService.VerifyEmbeddedSignature(installerPath);
                    if (trustResult != WinVerifyTrustResult.Success)
                    {
                        _logger.Error($"CertificateVerificationService: Could not verify trust of certificate at path: {installerPath}, WinVerifyTrust result: {trustResult}");
                        return VerificationStatus.STATUS_CERTIFICATE_VALIDATION_FAILED;
                    }

                    // Starts as failed, so an exception while reading certificate info leaves the
                    // installer rejected.
                    var returnValue = VerificationStatus.STATUS_CERTIFICATE_VALIDATION_FAILED;
                    try
                    {
                        var informationResult = _certificateInfoService.GetCertificateInfo(installerPath);
                        // An empty name or country means GetCertificateInfo could not read it; for
                        // example, a certificate with a name but no country field yields an empty
                        // CountryCode and ends up here.
                        if (informationResult.Name == string.Empty || informationResult.CountryCode == string.Empty)
                        {
                            returnValue = VerificationStatus.STATUS_CERTIFICATE_VALIDATION_FAILED;
                        }
                        else if (s_firstPartyCerts.Any(cert => cert.Name.Equals(informationResult.Name) && cert.CountryCode.Equals(informationResult.CountryCode)))
                        {
                            returnValue = VerificationStatus.STATUS_OK;
                        }
                        else
                        {
                            // A readable but unlisted signer is reported apart from a failed read.
                            returnValue = VerificationStatus.STATUS_CERTIFICATE_DISALLOWED;
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Error($"CertificateVerificationService: Exception received during GetCertificateName: {ex.Message}");
                    }

                    if (returnValue == VerificationStatus.STATUS_OK)
                    {
                        // Started inside the using block, so the file stays open with read-only
                        // sharing while the process launches.
                        return TryStartProcess(process, installerPath);
                    }

                    return returnValue;
                }
            }
            catch (System.IO.FileNotFoundException)
            {
                // A missing file is told apart from other open errors, such as denied access,
                // which fall to the general handler below.
                return VerificationStatus.STATUS_NOT_PRESENT;
            }
            catch (Exception ex)
            {
                _logger.Error($"CertificateVerificationService: Could not lock and execute path: {installerPath}: {ex.Message}");
                return VerificationStatus.STATUS_CERTIFICATE_VALIDATION_FAILED;
            }
        }

        #endregion

        #region Private Helper Methods

        /// <summary>
        /// Maps start outcomes to statuses: success gives OK, native error 740 gives elevation
        /// required, and any other exception gives did-not-start.
        /// </summary>
        private VerificationStatus TryStartProcess(IProcess process, string installerPath)
        {
            try
            {
                process.Start();
                return VerificationStatus.STATUS_OK;
            }
            catch (Win32Exception win32Error) when (win32Error.NativeErrorCode == 740)
            {
                _logger.Error($"CertificateVerificationService: Elevation required to start sub app {installerPath}: {win32Error.Message}");
                return VerificationStatus.STATUS_ELEVATION_REQUIRED;
            }
            catch (Exception ex)
            {
                _logger.Error($"CertificateVerificationService: Error during starting sub app {installerPath}: {ex.Message}");
                return VerificationStatus.STATUS_DID_NOT_START;
            }
        }

        #endregion
    }
}
