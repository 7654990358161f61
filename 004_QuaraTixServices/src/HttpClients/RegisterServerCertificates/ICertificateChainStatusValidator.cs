/*
 * Judges one X509ChainStatus entry, with an optional certificate, and returns a
 * ChainStatusValidationResult.
 */
using System.Security.Cryptography.X509Certificates;

namespace QuaraTix.Services.HttpClients.RegisterServerCertificates;

public interface ICertificateChainStatusValidator
{
    ChainStatusValidationResult GetChainStatusValidation(X509ChainStatus chainStatus, X509Certificate? certificate);
}
