/*
 * Pairs all overlays' settings with one flag; camelCase naming binds them as settings and
 * subAppOverlaysEnabled.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;

namespace QuaraTix.Models.Overlays;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record OverlaysSettings
{
    /// <summary>
    /// Starts as an empty list, so it is non-null when the key is absent.
    /// </summary>
    public IEnumerable<OverlaySettingsData> Settings { get; set; } = new List<OverlaySettingsData>();

    public bool SubAppOverlaysEnabled { get; set; } = false;
}
