using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using QuaraTix.Logging;
using QuaraTix.Services.Interfaces;
using static System.StringComparison;

namespace QuaraTix.Services.Services
{
    /// <summary>
    /// Certificate callback: accepts certificates with no policy errors; otherwise accepts only a
    /// self-signed one whose public key matches the configured certificate.
    /// </summary>
    public class RegisterServerCertificateValidationService : IRegisterServerCertificateValidationService
    {
        private readonly ILogger _logger;
        private readonly IApplicationConfigurationService _applicationConfigurationService;

        public RegisterServerCertificateValidationService(ILogger logger, IApplicationConfigurationService applicationConfigurationService)
        {
            _logger = logger;
            _applicationConfigurationService = applicationConfigurationService;
        }

        /// <summary>
        ///     This validation callback relies on the assumption that the certificate and certificate chains that are sent to it
        ///     are built properly and are valid based on the applicable checks as well as the PolicyErrors and Chain Status.
        ///     Additionally, this callback will have no knowledge of any duplicate certificates that are loaded into the trusted
        ///     root
        /// </summary>
        /// <param name="sender">The object that is initiating the callback</param>
        /// <param name="certificate">The certificate to check</param>
        /// <param name="chain">The certificate chain to check</param>
        /// <param name="sslPolicyErrors">The errors from the SSL stream encountered while validating the certificate</param>
        /// <returns>True if the certificate is accepted, otherwise false</returns>
        public bool RegisterCallback(
            object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            if (certificate == null)
            {
                _logger.Error("The certificate passed into the validation callback is null");
                return false;
            }

            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                // With no policy errors the certificate is accepted without the public key
                // comparison.
                return true;
            }

            // Assume something is wrong with the certificate unless it's just a self signed cert

            // Yes, it is possible for there to be a null status array, then one must assume the certificate is messed up
            if (chain != null && chain.ChainStatus != null)
            {
                // Here we check to make sure that the chain is not just self signed
                foreach (var chainStatus in chain.ChainStatus)
                {
                    // An entry with no errors needs no further check of its own; the remaining entries are still checked
                    if (chainStatus.Status == X509ChainStatusFlags.NoError)
                    {
                        // A NoError entry moves on to the next entry; the key comparison still
                        // runs afterwards.
                        continue;
                    }

                    // We look for any flags in the status that mean there is a problem with this certificate chain, we then check to make sure
                    // it's not just because the certificate is self signed (an untrusted root), if so, we need more information
                    // to determine if the cert is valid or not with the other checks below, if not, it's not valid
                    if ((chainStatus.Status != X509ChainStatusFlags.NoError &&
                         chainStatus.Status != X509ChainStatusFlags.UntrustedRoot)
                        || (chainStatus.Status == X509ChainStatusFlags.UntrustedRoot &&
                            certificate.Subject != certificate.Issuer)) // This checks to see if the cert was self signed
                    {
                        // Flags are compared whole. For example, UntrustedRoot combined with any
                        // other flag is not equal to UntrustedRoot, so it rejects.
                        _logger.Error("The certificate being validated is invalid");
                        return false;
                    }
                }
            }
            else
            {
                // If there is an error processing the certificate, then we assume that the certificate is messed up
                _logger.Error("There was an error processing the certificate during validation");
                return false;
            }

            // Reached when every status entry is NoError, or UntrustedRoot on a self-signed
            // certificate, or the status array is empty.
            return ValidateIsASteelSeriesCert(certificate);
        }

        private static string GetPublicKeyFromCertificate(string fullCertKey)
        {
            // The configured text is parsed from its UTF-8 bytes. Parse failures surface as
            // CryptographicException.
            using var cer = new X509Certificate(Encoding.UTF8.GetBytes(fullCertKey));
            return cer.GetPublicKeyString();
        }

        private bool ValidateIsASteelSeriesCert(X509Certificate certificate)
        {
            var knownSteelSeriesCerts = new List<string>();

            var certBase64String = _applicationConfigurationService.GGCertificateText;

            try
            {
                // A null text raises ArgumentNullException, caught as ArgumentException. Any
                // failure leaves the list empty, so every self-signed certificate is rejected
                // below.
                var key = GetPublicKeyFromCertificate(certBase64String);
                knownSteelSeriesCerts.Add(key);
            }
            catch (Exception e) when (e is System.Security.Cryptography.CryptographicException || e is ArgumentException)
            {
                _logger.Error(e, "The certificate was invalid, ignoring.");
            }

            // Matching is on the public key alone, so a certificate reissued with the same key
            // still passes.
            if (!string.IsNullOrEmpty(knownSteelSeriesCerts.FirstOrDefault(c =>
                    certificate.GetPublicKeyString().Equals(c, InvariantCulture))))
            {
                return true;
            }

            _logger.Error("The self signed certificate being validated, was not a known SteelSeries certificate");
            return false;
        }
    }
}
