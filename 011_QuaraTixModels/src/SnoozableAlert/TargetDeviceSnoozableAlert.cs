/*
 * Models a snoozable alert tied to a target audio device, serialized camel-cased and hidden unless
 * ShouldShow is set.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using QuaraTix.Models.Onboarding;

namespace QuaraTix.Models.SnoozableAlert;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record TargetDeviceSnoozableAlert
{
	public bool ShouldShow { get; set; } = false;

	public SteelSeriesAudioDevice Device { get; set; }
}
