/*
 * Holds one device entry read from or written to JSON: its name, an optional list of mmDevices
 * ids, and a connection flag.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace QuaraTix.Models.AudioDeviceMetadata;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record WirelessEngineDevice
{
    [JsonProperty("deviceName")]
    public string Name { get; set; }

    /// <summary>
    /// A null list is left out of the JSON when serializing.
    /// </summary>
    [JsonProperty("mmDevices", NullValueHandling = NullValueHandling.Ignore)]
    public IEnumerable<string> MmDeviceIds { get; set; }

    /// <summary>
    /// It has no explicit name, so the camel-case strategy writes it as isConnected.
    /// </summary>
    public bool IsConnected { get; set; }
}
