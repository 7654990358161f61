/*
 * Pairs a selected virtual audio device with a favorite-limit flag, serialized with camelCase
 * property names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace QuaraTix.Models.Configs;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record ConfigOption(VirtualAudioDevice VirtualAudioDevice, bool IsFavoriteLimitReached);
