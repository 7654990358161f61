/*
 * JSON record of a device connection read with snake_case names; id and name must both be present
 * and non-null.
 */
using Newtonsoft.Json;

namespace QuaraTix.Models.Events.DeviceConnection;

[JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.SnakeCaseNamingStrategy))]
public record DeviceConnectionData([property: JsonProperty(Required = Required.Always)] int Id, [property: JsonProperty(Required = Required.Always)] string Name);
