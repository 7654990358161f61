using System.Security.Cryptography.X509Certificates;
using SteelSeries.GG.Logging;

namespace GG.Services.GGProxy;

/// <summary>
/// Holds the old GG server that GG's proxy forwards to, once old GG is ready. The forwarding
/// itself is the start's status-code handler, which sends every unknown route to old GG's address
/// through the GG client.
/// </summary>
public class GGProxyService : IGGProxyService
{
    private readonly ILogger _logger;
    private readonly object _lock = new();
    private string? _oldGGServer;
    private X509Certificate2? _oldGGCertificate;

    public GGProxyService(ILogger logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Called again after old GG restarts, with its new address and certificate.
    /// </summary>
    public void StartProxy(string oldGGServer, string oldGGCert)
    {
        ArgumentException.ThrowIfNullOrEmpty(oldGGServer);
        var certificate = X509Certificate2.CreateFromPem(oldGGCert);

        lock (_lock)
        {
            _oldGGServer = oldGGServer;
            _oldGGCertificate?.Dispose();
            _oldGGCertificate = certificate;
        }

        _logger.Information($"GG proxy forwarding to old GG at {oldGGServer} (certificate {certificate.Thumbprint})");
    }
}
