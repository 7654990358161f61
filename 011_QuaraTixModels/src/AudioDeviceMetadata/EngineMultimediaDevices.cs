/*
 * Wraps multimedia devices, named in snake case in JSON and starting as a new instance.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace QuaraTix.Models.AudioDeviceMetadata;

[JsonObject(NamingStrategyType = typeof(SnakeCaseNamingStrategy))]
public record EngineMultimediaDevices
{
    public MultimediaDevices MultimediaDevices { get; set; } = new MultimediaDevices();
}
