/*
 * Decides whether a server certificate presented during a TLS handshake is accepted, by combining
 * the platform's policy errors, per-status chain checks and a pinned list of public keys. The
 * constructor seeds the pinned list from GGCertificateText, and AddCertificate can add more
 * entries later. IsValidServerCertificate has the shape of a server certificate validation
 * callback. It accepts at once when no policy errors were found. Otherwise every chain status must
 * pass ICertificateChainStatusValidator, and IsASteelSeriesCert must then find the certificate's
 * public key in the pinned list. Each rejection is logged with certificate, chain and request
 * details.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Newtonsoft.Json;
using QuaraTix.Logging;
using QuaraTix.Models.Certificate;
using QuaraTix.Services.Interfaces;
using QuaraTix.Services.RegisterServerCertificates;

namespace QuaraTix.Services.Services
{
    public class RegisterServerCertificateService : IRegisterServerCertificateService
    {
        private readonly ICertificateChainStatusValidator _certificateChainStatusValidator;
        private readonly ILogger _logger;
        /// <summary>
        /// Pinned certificates, compared by their public key string only. Entries are only ever
        /// added, and AddCertificate keeps at most one entry per distinct key.
        /// </summary>
        private readonly List<CertificateInfo> _steelSeriesCertificates = [];

        public RegisterServerCertificateService(ICertificateChainStatusValidator certificateChainStatusValidator,
                                                ILogger logger,
                                                IApplicationConfigurationService applicationConfigurationService)
        {
            _certificateChainStatusValidator = certificateChainStatusValidator ?? throw new ArgumentNullException(nameof(certificateChainStatusValidator));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // Add the current certificate to the trusted ones
            ArgumentNullException.ThrowIfNull(applicationConfigurationService);
            // A configured certificate that cannot be processed is logged and swallowed. The
            // service is still built, but with an empty pinned list, so any certificate that
            // arrives with policy errors is then rejected.
            try
            {
                AddCertificate(applicationConfigurationService.GGCertificateText);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Unable to process GG certificate");
            }
        }

        public bool IsValidServerCertificate(object sender,
                                             X509Certificate certificate,
                                             X509Chain chain,
                                             SslPolicyErrors sslPolicyErrors)
        {
            using var timeAnalysisLogger = _logger.TimeAnalysis();
            if (certificate is null)
            {
                _logger.Error("The certificate passed into the validation callback is null");
                return false;
            }

            // With no policy errors, the pinned list is never consulted.
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }

            // Every chain status must be accepted, and the first rejected one ends the check with
            // false after its dates and chain policy are logged. A null chain or status array is
            // rejected outright, while an empty status array goes straight to the key check.
            if (chain != null && chain.ChainStatus != null)
            {
                foreach (var chainStatus in chain.ChainStatus)
                {
                    var validateResult = _certificateChainStatusValidator.GetChainStatusValidation(chainStatus, certificate);
                    if (!validateResult.IsValid)
                    {
                        _logger.Debug($"Cannot Validate ChainStatus on RegisterValidationCallback: {chainStatus.Status}, " +
                                      $"{certificate.Subject}, {certificate.Issuer}, {sslPolicyErrors}");

                        _logger.Debug($"Certificated date details - " +
                                      $"Effective date: {certificate.GetEffectiveDateString()}, Expiration date: {certificate.GetExpirationDateString()}, " +
                                      $"UTC : {DateTime.UtcNow}, " +
                                      $"Local : {DateTime.Now}");
                        _logger.Debug($"Chain details - " +
                                      $"flags: {chain.ChainPolicy.VerificationFlags}, " +
                                      $"VerificationTime: {chain.ChainPolicy.VerificationTime}, " +
                                      $"UTC : {DateTime.UtcNow}, " +
                                      $"Local : {DateTime.Now}");

                        _logger.Debug(sender is HttpRequestMessage httpReq
                                          ? $"senderRequestUri : '{httpReq.RequestUri}'"
                                          : $"Unknown sender : '{sender}'" ?? "");

                        validateResult.Log("The certificate being validated is invalid");
                        return false;
                    }
                }
            }
            else
            {
                _logger.Error("Cannot process certificate");
                return false;
            }

            // Reached only when policy errors were reported but every chain status passed, so the
            // public key match decides the outcome.
            return IsASteelSeriesCert(certificate, sender);
        }

        public void AddCertificate(string certText)
        {
            using var timeAnalysisLogger = _logger.TimeAnalysis();
            ArgumentException.ThrowIfNullOrWhiteSpace(certText);

            // The text is converted to UTF-8 bytes and parsed as certificate data, so it must hold
            // an encoding X509Certificate can read from bytes; parse errors propagate to the
            // caller. The certificate is disposed when the method ends, and only the
            // CertificateInfo built from it is stored.
            using var certificate = new X509Certificate(Encoding.UTF8.GetBytes(certText));
            var certInfo = new CertificateInfo(certificate);

            // A key already present is logged and skipped, leaving the list unchanged.
            if (!_steelSeriesCertificates.Exists(c =>
                    certInfo.PublicKey.Equals(c.PublicKey, StringComparison.InvariantCulture)))
            {
                _steelSeriesCertificates.Add(certInfo);
            }
            else
            {
                _logger.Debug("Certificate already exists: " + JsonConvert.SerializeObject(certInfo));
            }
        }

        private bool IsASteelSeriesCert(X509Certificate certificate, object sender)
        {
            var certInfo = new CertificateInfo(certificate);
            // In this step a public key match alone is enough; the subject, issuer and dates play
            // no part.
            if (_steelSeriesCertificates.Exists(
                    c => certInfo.PublicKey.Equals(c.PublicKey, StringComparison.InvariantCulture)))
            {
                return true;
            }

            _logger.Debug("Invalid SteelSeries certificate: " + JsonConvert.SerializeObject(certInfo));
            _logger.Debug(sender is HttpRequestMessage httpReq
                              ? $"senderRequestUri : '{httpReq.RequestUri}'"
                              : $"Unknown sender : '{sender}'" ?? "");
            // Dumps every pinned entry so a mismatch can be compared against the known keys.
            _steelSeriesCertificates.ForEach(existingCert =>
            {
                _logger.Debug("Existing certificate: " + JsonConvert.SerializeObject(existingCert));
            });

            _logger.Error("The self signed certificate being validated, was not a known SteelSeries certificate.");
            return false;
        }
    }
}
