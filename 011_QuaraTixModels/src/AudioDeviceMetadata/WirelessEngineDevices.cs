/*
 * Wraps a collection of device entries as one JSON object.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace QuaraTix.Models.AudioDeviceMetadata;

public record WirelessEngineDevices
{
    /// <summary>
    /// A null collection is omitted when serializing instead of being written as null.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public IEnumerable<WirelessEngineDevice> Devices { get; set; }
}
