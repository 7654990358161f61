/*
 * Turns one X509ChainStatus into a ChainStatusValidationResult that holds a verdict and a log
 * action, which runs only when the caller calls Log with a message. Rules are looked up by the
 * exact Status value in a dictionary. NoError passes, NotTimeValid fails with a warning, and
 * UntrustedRoot passes only for self-signed certificates. Any other status falls back to the error
 * rule.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using QuaraTix.Logging;

namespace QuaraTix.Services.HttpClients.RegisterServerCertificates
{
    public class CertificateChainStatusValidator : ICertificateChainStatusValidator
    {
        private readonly ILogger _logger;
        private readonly Dictionary<X509ChainStatusFlags, Func<X509ChainStatus, X509Certificate, ChainStatusValidationResult>> _resultFactories;

        public CertificateChainStatusValidator(ILogger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _resultFactories = new Dictionary<X509ChainStatusFlags, Func<X509ChainStatus, X509Certificate, ChainStatusValidationResult>>
            {
                [X509ChainStatusFlags.NoError] = CreateOkResult,
                [X509ChainStatusFlags.NotTimeValid] = CreateNotTimeValidResult,
                [X509ChainStatusFlags.UntrustedRoot] = CreateUntrustedRootResult
            };
        }

        public ChainStatusValidationResult GetChainStatusValidation(X509ChainStatus chainStatus, X509Certificate certificate)
        {
            // Status is a flags value, so a combined value such as NotTimeValid|UntrustedRoot
            // matches no key and is rejected by the error rule, even though each flag alone has
            // its own entry.
            return _resultFactories.GetValueOrDefault(chainStatus.Status, CreateErrorResult)
                .Invoke(chainStatus, certificate);
        }

        private ChainStatusValidationResult CreateNotTimeValidResult(X509ChainStatus chainStatus, X509Certificate certificate)
        {
            // NotTimeValid fails even for self-signed certificates. The dates and current times
            // are read when Log runs, not when the result is created.
            return new ChainStatusValidationResult(false, message =>
            {
                _logger.Debug($"Certificate chain status: {X509ChainStatusFlags.NotTimeValid}: '{chainStatus.StatusInformation}'; Effective date: {certificate?.GetEffectiveDateString()}, Expiration date: {certificate?.GetExpirationDateString()}, Utc: {DateTime.UtcNow}, Local: {DateTime.Now}");
                _logger.Warning(message);
            });
        }

        private ChainStatusValidationResult CreateUntrustedRootResult(X509ChainStatus chainStatus, X509Certificate certificate)
        {
            // Self-signed means Subject equals Issuer as strings. For example, Subject and Issuer
            // both "CN=localhost" pass, while a certificate issued by an unknown authority is
            // rejected. Final acceptance then depends on the key check in
            // CertificateValidationService.
            return certificate != null && certificate.Subject == certificate.Issuer
                ? CreateOkResult(chainStatus, certificate)
                : CreateErrorResult(chainStatus, certificate);
        }

        /// <summary>
        /// Any chain status without its own rule rejects the certificate; the status is logged
        /// with the message when the result's Log is called.
        /// </summary>
        private ChainStatusValidationResult CreateErrorResult(X509ChainStatus chainStatus, X509Certificate certificate)
        {
            return new ChainStatusValidationResult(false, message =>
                _logger.Error($"{message} Certificate chain status: {chainStatus.Status}: '{chainStatus.StatusInformation}'; Subject: {certificate?.Subject}, Issuer: {certificate?.Issuer}"));
        }

        private static ChainStatusValidationResult CreateOkResult(X509ChainStatus chainStatus, X509Certificate certificate)
        {
            // The log action is empty, so calling Log on a passing result writes nothing.
            return new ChainStatusValidationResult(true, _ => { });
        }
    }
}
