using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;


using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Models.Events.Status;

/// <summary>
/// A type collecting status information for each virtual audio device.
/// </summary>
[JsonObject(ItemRequired = Required.Always, NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record VadStatus()
{
    /// <summary>
    /// Gets or sets the identifier for this object.
    /// </summary>
    public string Id { get; set; }

    /// <summary>
    /// Gets or sets the data flow of the virtual audio device. Either a source or a sink.
    /// </summary>
    public DeviceDataFlow DataFlow { get; set; }

    /// <summary>
    /// Gets or sets the virtual audio device type. Either Chat or Game.
    /// </summary>
    public DeviceRole VirtualAudioDevice { get; set; }

    /// <summary>
    /// Gets or sets the default roles of devices. See <see cref="DeviceDefaultRoles"/>.
    /// </summary>
    public DeviceDefaultRoles DefaultRole { get; set; }

    /// <summary>
    /// Gets or sets whether the device channel is enabled (began audio capture).
    /// </summary>
    public bool IsChannelEnabled { get; set; }

    /// <summary>
    /// Gets or sets the virtual audio device ID.
    /// </summary>
    [JsonProperty(Required = Required.AllowNull)]
    public string StreamRedirectionDevice { get; set; }

    /// <summary>
    /// Gets or sets the virtual audio device name.
    /// </summary>
    [JsonProperty(Required = Required.AllowNull)]
    public string StreamRedirectionDeviceName { get; set; }

    /// <summary>
    /// Gets or sets the active config instance that provides current device and app redirections.
    /// </summary>
    public ConfigStatus Config { get; set; }
}
