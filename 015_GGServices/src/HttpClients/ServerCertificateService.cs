using SteelSeries.GG.Logging;

namespace GG.Services.HttpClients;

/// <summary>
/// The server certificate service that GG's start registers and shares with the container. No
/// caller reads anything from it yet.
/// </summary>
public interface IServerCertificateService
{
}

public class ServerCertificateService : IServerCertificateService
{
    private readonly ILogger _logger;

    public ServerCertificateService(ILogger logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }
}
