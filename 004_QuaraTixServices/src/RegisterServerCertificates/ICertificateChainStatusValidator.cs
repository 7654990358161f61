/*
 * Judges one X509 chain status entry against a given certificate and returns a
 * ChainStatusValidationResult.
 */
using System.Security.Cryptography.X509Certificates;

namespace QuaraTix.Services.RegisterServerCertificates
{
    public interface ICertificateChainStatusValidator
    {
        ChainStatusValidationResult GetChainStatusValidation(X509ChainStatus chainStatus, X509Certificate certificate);
    }
}
