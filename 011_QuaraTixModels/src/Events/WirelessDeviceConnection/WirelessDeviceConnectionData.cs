/*
 * camelCase JSON record of a connection state whose isConnected value is required when
 * deserializing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace QuaraTix.Models.Events.WirelessDeviceConnection;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record class WirelessDeviceConnectionData(string DeviceName,
    [property: JsonProperty(Required = Required.Always)]
    bool IsConnected, IEnumerable<string> Devices)
{
    /// <summary>
    /// A null constructor argument becomes an empty array.
    /// </summary>
    public IEnumerable<string> Devices { get; init; } = Devices ?? Array.Empty<string>();
}
