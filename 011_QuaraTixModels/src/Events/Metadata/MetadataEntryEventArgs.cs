/*
 * Describes one device in an event payload: an id, a display name and a set of supported features,
 * mapped to JSON with snake_case names except DeviceName, which is pinned to "deviceName".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using QuaraTix.Models.Features;

namespace QuaraTix.Models.Events.Metadata;

[JsonObject(NamingStrategyType = typeof(SnakeCaseNamingStrategy))]
public record MetadataEntryEventArgs
{
    private readonly HashSet<Feature> _supportedFeatures;
    public HashSet<Feature> SupportedFeatures
    {
        get => _supportedFeatures;
        init => _supportedFeatures = value;
    }

    private string _deviceId;
    /// <summary>
    /// Required.Always makes deserialization fail when "device_id" is absent or null.
    /// </summary>
    [JsonProperty(Required = Required.Always)]
    public string DeviceId
    {
        get => _deviceId;
        set => _deviceId = value;
    }

    private string _deviceName;
    [JsonProperty("deviceName", Required = Required.Always)]
    public string DeviceName
    {
        get => _deviceName;
        set => _deviceName = value;
    }

    /// <summary>
    /// Newtonsoft builds instances through this constructor; the feature set is stored by
    /// reference, so later changes to the caller's set show through SupportedFeatures.
    /// </summary>
    [JsonConstructor]
    public MetadataEntryEventArgs(string DeviceId, string DeviceName, HashSet<Feature> SupportedFeatures) {
        _supportedFeatures = SupportedFeatures;
        this._deviceId = DeviceId;
        this._deviceName = DeviceName;
    }

    public void Deconstruct(out string DeviceId, out string DeviceName, out HashSet<Feature> SupportedFeatures) {
        DeviceId = this.DeviceId;
        DeviceName = this.DeviceName;
        SupportedFeatures = this.SupportedFeatures;
    }
}
