/*
 * Holds six string names for HTTP clients, so code that registers or requests a client by name
 * shares a single spelling for each.
 */
namespace QuaraTix.Services.Constants;

public static class HttpClients
{
    public static readonly string GGClient = "gg";
    public static readonly string ConfigSharingClient = "config_sharing";
    public static readonly string EngineClient = "engine";
    public static readonly string ConfigSharingCdnClient = "steelseriescdn";
    public static readonly string SonarHttpClientName = "SonarHttpClient";
    public static readonly string ExternalHttpClient = "externalHttpClient";
}
