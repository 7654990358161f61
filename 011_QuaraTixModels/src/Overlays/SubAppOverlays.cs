using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace QuaraTix.Models.Overlays;

/// <summary>
/// Camel-case naming serializes ProductName as "productName"; Overlays starts as an empty list
/// rather than null.
/// </summary>
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record SubAppOverlays
{
    public string ProductName { get; set; }
    public IEnumerable<OverlayData> Overlays { get; set; } = new List<OverlayData>();
}
