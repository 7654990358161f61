/*
 * Pairs a device id with a float volume, serialized in camelCase.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace QuaraTix.Models.Volumes.Socket;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record DeviceVolume(string DeviceId, float Volume);
