/*
 * Health-check payload whose result counts as healthy only when both reported flags are true.
 */
using Newtonsoft.Json;

namespace QuaraTix.Models.Health;

public record GGHealth
{
    [JsonProperty("healthCheck")]
    public GGHealthCheck HealthCheck { get; set; }
}

public record GGHealthCheck
{
    [JsonProperty("status")]
    public bool Status { get; set; }
    
    [JsonProperty("db_read")]
    public bool DbRead { get; set; }

    /// <summary>
    /// A flag missing from the JSON stays false, so the check reports unhealthy.
    /// </summary>
    public bool IsHealthy()
    {
        return Status && DbRead;
    }
}
