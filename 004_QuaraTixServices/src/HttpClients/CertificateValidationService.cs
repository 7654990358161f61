/*
 * Validates TLS server certificates and keeps a list of known certificates, matched by public key.
 * The constructor seeds the list from the configured GG certificate text, and AddCertificate adds
 * more later. IsValidServerCertificate has the shape of a server-certificate validation callback.
 * It accepts at once when there are no policy errors. Otherwise it asks
 * ICertificateChainStatusValidator about each chain status, and only if every status passes does
 * it accept the certificate, and then only when its public key is in the known list.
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
using QuaraTix.Services.ApplicationConfiguration;
using QuaraTix.Services.HttpClients.RegisterServerCertificates;

namespace QuaraTix.Services.HttpClients
{
    public class CertificateValidationService : ICertificateValidationService
    {
        private readonly ICertificateChainStatusValidator _certificateChainStatusValidator;
        private readonly ILogger _logger;
        /// <summary>
        /// Known certificates, compared only by their PublicKey string. Entries are only ever added
        /// in this class, never removed.
        /// </summary>
        private readonly List<CertificateInfo> _steelSeriesCertificates = new List<CertificateInfo>();

        public CertificateValidationService(
            ICertificateChainStatusValidator certificateChainStatusValidator,
            ILogger logger,
            IApplicationConfigurationService applicationConfigurationService)
        {
            _certificateChainStatusValidator = certificateChainStatusValidator ?? throw new ArgumentNullException(nameof(certificateChainStatusValidator));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            ArgumentNullException.ThrowIfNull(applicationConfigurationService);
            // A missing or unparsable configured certificate is logged instead of failing
            // construction. The service then starts with an empty list, so any certificate with
            // policy errors that reaches the final key check is rejected.
            try
            {
                AddCertificate(applicationConfigurationService.GGCertificateText);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Unable to process GG certificate");
            }
        }

        public bool IsValidServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            using var _ = _logger.TimeAnalysis();
            if (certificate == null)
            {
                _logger.Error("The certificate passed into the validation callback is null");
                return false;
            }

            // With no policy errors the platform chain check already passed, so the known-key list
            // is not consulted at all.
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }

            // A missing chain or status array leaves nothing to judge the errors by, so the
            // certificate is rejected. Otherwise the first failing status logs its details and
            // rejects.
            if (chain?.ChainStatus != null!)
            {
                foreach (var chainStatus in chain.ChainStatus)
                {
                    var validationResult = _certificateChainStatusValidator.GetChainStatusValidation(chainStatus, certificate);
                    if (!validationResult.IsValid)
                    {
                        _logger.Debug($"Cannot Validate ChainStatus on RegisterValidationCallback: {chainStatus.Status}, {certificate.Subject}, {certificate.Issuer}, {sslPolicyErrors}");
                        _logger.Debug($"Certificated date details - Effective date: {certificate.GetEffectiveDateString()}, Expiration date: {certificate.GetExpirationDateString()}, UTC : {DateTime.UtcNow}, Local : {DateTime.Now}");
                        _logger.Debug($"Chain details - flags: {chain.ChainPolicy.VerificationFlags}, VerificationTime: {chain.ChainPolicy.VerificationTime}, UTC : {DateTime.UtcNow}, Local : {DateTime.Now}");
                        // An HttpRequestMessage sender is logged by its RequestUri; any other
                        // sender is logged through ToString.
                        _logger.Debug(sender is HttpRequestMessage request
                            ? $"senderRequestUri : '{request.RequestUri}'"
                            : $"Unknown sender : '{sender?.ToString()}'");
                        validationResult.Log("The certificate being validated is invalid");
                        return false;
                    }
                }
            }
            else
            {
                _logger.Error("Cannot process certificate");
                return false;
            }

            // Passing every chain status is not enough on its own. For example, a self-signed
            // certificate whose only status is UntrustedRoot passes the validator, but it is
            // accepted here only if its public key was added earlier.
            return IsASteelSeriesCert(certificate, sender);
        }

        public void AddCertificate(string certText)
        {
            using var _ = _logger.TimeAnalysis();
            // Null, empty or whitespace text throws before any parsing; the constructor catches
            // this for the configured certificate.
            ArgumentException.ThrowIfNullOrWhiteSpace(certText);

            // The text is turned into UTF-8 bytes for the certificate constructor, so text it
            // cannot parse throws from here.
            using var certificate = new X509Certificate(Encoding.UTF8.GetBytes(certText));
            var certInfo = new CertificateInfo(certificate);

            // A certificate whose key is already known is only logged, so adding the same
            // certificate twice leaves one entry.
            if (!_steelSeriesCertificates.Exists(c => certInfo.PublicKey.Equals(c.PublicKey, StringComparison.InvariantCulture)))
            {
                _steelSeriesCertificates.Add(certInfo);
                return;
            }

            _logger.Debug("Certificate already exists: " + JsonConvert.SerializeObject(certInfo));
        }

        private bool IsASteelSeriesCert(X509Certificate certificate, object? sender)
        {
            var certInfo = new CertificateInfo(certificate);

            if (_steelSeriesCertificates.Exists(c => certInfo.PublicKey.Equals(c.PublicKey, StringComparison.InvariantCulture)))
            {
                return true;
            }

            _logger.Debug("Invalid SteelSeries certificate: " + JsonConvert.SerializeObject(certInfo));
            _logger.Debug(sender is HttpRequestMessage request
                ? $"senderRequestUri : '{request.RequestUri}'"
                : $"Unknown sender : '{sender?.ToString()}'");
            // On a miss, every known entry is logged next to the rejected one for comparison.
            _steelSeriesCertificates.ForEach(existingCert => _logger.Debug("Existing certificate: " + JsonConvert.SerializeObject(existingCert)));
            _logger.Error("The self signed certificate being validated, was not a known SteelSeries certificate.");

            return false;
        }
    }
}
