/*
 * Pairs a device role with an enabled flag. Both camelCase JSON keys are required and must not be
 * null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Models.Redirection;

[JsonObject(ItemRequired = Required.Always, NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record StreamRedirectionStatus(DeviceRole Role, bool IsEnabled);
