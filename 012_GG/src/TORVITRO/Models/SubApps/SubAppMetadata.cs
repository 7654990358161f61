/*
 * Holds the server and frontend addresses as camelCase JSON keys. Each property uses
 * NullToEmptyStringSerializer, so a null value is written as an empty string.
 */
using System.Text.Json.Serialization;
using GG.Models.Serializers;

namespace GG.Models.SubApps;

/// <summary>
/// Represents the one or more servers the main app queries information from
/// </summary>
public record SubAppMetadata
{
    /// <summary>
    /// A JSON null still reads back as null, so a null address becomes "" after one write and read.
    /// </summary>
    [JsonPropertyName("encryptedWebServerAddress")]
    [JsonConverter(typeof(NullToEmptyStringSerializer))]
    public string EncryptedWebServerAddress { get; set; }
    
    [JsonPropertyName("webServerAddress")]
    [JsonConverter(typeof(NullToEmptyStringSerializer))]
    public string WebServerAddress { get; set; }
    
    [JsonPropertyName("offlineFrontendAddress")]
    [JsonConverter(typeof(NullToEmptyStringSerializer))]
    public string OfflineFrontendAddress { get; set; }
    
    [JsonPropertyName("onlineFrontendAddress")]
    [JsonConverter(typeof(NullToEmptyStringSerializer))]
    public string OnlineFrontendAddress { get; set; }
}
