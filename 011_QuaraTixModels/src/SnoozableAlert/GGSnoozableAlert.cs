/*
 * Defines a camel-cased JSON model for a snoozable alert, wrapped in an object whose Alert may be
 * missing or null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace QuaraTix.Models.SnoozableAlert;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record GGSnoozableAlertWrapper
{
    public GGSnoozableAlert? Alert { get; set; }
}

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record GGSnoozableAlert
{
    public bool ShouldShow { get; set; } = false;
}
