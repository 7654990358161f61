using System;

namespace QuaraTix.Services.HttpClients.RegisterServerCertificates
{
    /// <summary>
    /// Event to add to log of chain validation result
    /// </summary>
    /// <param name="IsValid">Set if valid</param>
    /// <param name="Log">Log action</param>
    public record ChainStatusValidationResult(
        bool IsValid,
        Action<string> Log);
}
