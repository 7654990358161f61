/*
 * Classifies a single X509 chain status entry for a certificate into a validity flag plus a
 * deferred logging action. A dictionary maps status flags to result factories. A status with no
 * exact entry, including any combination of several flags, falls back to CreateErrorResult.
 * NoError is accepted, NotTimeValid is rejected, and UntrustedRoot is accepted only when the
 * subject equals the issuer.
 */
using System.Security.Cryptography.X509Certificates;
using QuaraTix.Logging;

namespace QuaraTix.Services.RegisterServerCertificates;

public partial class CertificateChainStatusValidator : ICertificateChainStatusValidator
{
    private readonly ILogger _logger;
    private readonly Dictionary<X509ChainStatusFlags, Func<X509ChainStatus, X509Certificate, ChainStatusValidationResult>> _resultFactories;

    public CertificateChainStatusValidator(ILogger logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        _resultFactories = new()
        {
            [X509ChainStatusFlags.NoError] = CreateOkResult,
            [X509ChainStatusFlags.NotTimeValid] = CreateNotTimeValidResult,
            [X509ChainStatusFlags.UntrustedRoot] = CreateUntrustedRootResult,
        };
    }

    public ChainStatusValidationResult GetChainStatusValidation(X509ChainStatus chainStatus, X509Certificate certificate) =>
        _resultFactories.GetValueOrDefault(chainStatus.Status, CreateErrorResult)(chainStatus, certificate);

    /// <summary>
    /// The logging runs only when the caller invokes Log. It first writes debug detail with the
    /// certificate's validity dates and the current UTC and local times, then logs the caller's
    /// message as a warning.
    /// </summary>
    private ChainStatusValidationResult CreateNotTimeValidResult(X509ChainStatus chainStatus, X509Certificate certificate) => new(
            IsValid: false,
            Log: message =>
            {
                _logger.Debug(
                    $"Certificate chain status: {X509ChainStatusFlags.NotTimeValid}: '{chainStatus.StatusInformation}'; " +
                    $"Effective date: {certificate.GetEffectiveDateString()}, " +
                    $"Expiration date: {certificate.GetExpirationDateString()}, " +
                    $"Utc: {DateTime.UtcNow}, " +
                    $"Local: {DateTime.Now}");

                _logger.Warning(message);
            });

    /// <summary>
    /// An untrusted root is accepted only when subject and issuer names match. Any other untrusted
    /// root becomes an error result.
    /// </summary>
    private ChainStatusValidationResult CreateUntrustedRootResult(X509ChainStatus chainStatus, X509Certificate certificate) =>
        certificate.Subject == certificate.Issuer
            ? CreateOkResult(chainStatus, certificate)
            : CreateErrorResult(chainStatus, certificate);

    /// <summary>
    /// Its Log action ignores the message, so accepted statuses write nothing.
    /// </summary>
    private static ChainStatusValidationResult CreateOkResult(X509ChainStatus chainStatus, X509Certificate certificate) => new(IsValid: true, _ => { });
}

public record ChainStatusValidationResult(bool IsValid, Action<string> Log);
