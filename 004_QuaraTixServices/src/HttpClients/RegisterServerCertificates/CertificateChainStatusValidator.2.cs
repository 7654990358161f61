using System.Security.Cryptography.X509Certificates;

namespace QuaraTix.Services.HttpClients.RegisterServerCertificates
{
    public partial class CertificateChainStatusValidator
    {
        /// <summary>
        /// Any chain status without its own rule rejects the certificate; the status is logged
        /// with the message when the result's Log is called.
        /// </summary>
        private ChainStatusValidationResult CreateErrorResult(X509ChainStatus chainStatus, X509Certificate certificate)
        {
            return new ChainStatusValidationResult(false, message =>
                _logger.Error($"{message} Certificate chain status: {chainStatus.Status}: '{chainStatus.StatusInformation}'; Subject: {certificate.Subject}, Issuer: {certificate.Issuer}"));
        }
    }
}
