/*
 * Holds one audio device as the engine reports it; the camel-case naming strategy maps each
 * property to keys such as deviceId and mmDeviceId.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using QuaraTix.Models.Features;

namespace QuaraTix.Models.AudioDeviceMetadata;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record EngineMmDeviceMetadata
{
    public int DeviceId { get; set; }
    public string MmDeviceId { get; set; }
    public string DeviceName { get; set; }
    /// <summary>
    /// A missing key leaves this empty rather than null.
    /// </summary>
    public IEnumerable<Feature> SupportedFeatures { get; set; } = new List<Feature>();
}
