/*
 * Chooses the two local ports for the web server: one for the user interface and one for the
 * external API. Each comes from an environment variable if set. Otherwise it is the first port in
 * 6327–6336 that can be bound on loopback. The external choice skips the port already picked for
 * the user interface.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

using GG.Logging.Loggers;

using SteelSeries.GG.Logging;

namespace GG.Executable.Utilities;

internal static class WebServerUtlity
{
    private static readonly int s_ggPortMin = 6327;
    private static readonly int s_ggPortMax = 6336;
    private static readonly string s_webServerPortOverrideVariable = "GGEZ_ENCRYPTED_WEB_SERVER_PORT";
    private static readonly string s_externalWebServerPortOverrideVariable = "GGEZ_EXTERNAL_WEB_SERVER_PORT";

    // Generate a free port by checking if we can bind it.
    private static int GenerateSinglePort(string overrideVariable, int? excludedPort, ILogger logger)
    {
        // An override is returned as is, without checking that it can be bound; a non-numeric
        // value throws.
        var portNumber = Environment.GetEnvironmentVariable(overrideVariable);
        if (portNumber != null)
        {
            if (!int.TryParse(portNumber, out var overridePort))
            {
                logger.Error($"Unable to bind web address to port {portNumber}");
                throw new InvalidOperationException($"Unable to bind web address to port {portNumber}");
            }
            return overridePort;
        }

        // Ten ports are tried in ascending order.
        for (var port = s_ggPortMin; port <= s_ggPortMax; port++)
        {
            if (port == excludedPort)
            {
                continue;
            }
            try
            {
                // The listener is only a probe and is disposed on return, so the port is free
                // again when the caller binds it.
                using var tcpListener = new TcpListener(IPAddress.Loopback, port);
                logger.Debug($"Trying to use port {port}...");
                tcpListener.Start();
                return port;
            }
            catch
            {
                logger.Information($"Unable to bind web address to port {port}...");
            }
        }
        logger.Error($"Unable to find an available port in between {s_ggPortMin} and {s_ggPortMax}");
        throw new InvalidOperationException($"Unable to find an available port in between {s_ggPortMin} and {s_ggPortMax}");
    }
    public static (int UserInterface, int External) GeneratePort(ILogger logger)
    {
        // default for int? is null, so no port is excluded for the user interface.
        var userInterfacePort = GenerateSinglePort(s_webServerPortOverrideVariable, excludedPort: default, logger);
        // Because the probe released the first port, excluding it is what stops both calls
        // returning the same number; e.g. if 6327 is free, the UI gets 6327 and the external API
        // tries from 6328.
        var externalApiPort = GenerateSinglePort(s_externalWebServerPortOverrideVariable, excludedPort: userInterfacePort, logger);

        return (userInterfacePort, externalApiPort);
    }
}
